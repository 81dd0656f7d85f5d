/*
 * Tests stored-image handles against a USB camera that each test opens. Each test captures through
 * Capture, which returns the handle carried by the CameraImageAdded event, and then checks
 * listing, basic info, previews, tiles, full-image transfer, deletion and host storage capacity.
 * Preview, Tile and BasicImageInfo wait through the handle's own listener. RequestImageAsync and
 * DeleteImage are followed by a listener the test makes itself.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static GARTARO.CameraSdk.Tests.Helpers;

namespace GARTARO.CameraSdk.Tests
{
    public class ImageTests
    {
        /// <summary>Captures an image and returns its handle, as the CameraImageAdded event hands it over.</summary>
        private static IStoredImageHandle Capture(Camera camera)
        {
            // The listener is enabled before TriggerCapture, so the addition event can't fire
            // before anyone is listening.
            using (var listener = new Listener())
            {
                listener.EnableNotification(camera, EventType.CameraImageAdded);
                camera.TriggerCapture();
                // Only one event is read: with just CameraImageAdded enabled for this camera, the
                // first event is taken as the capture's, and a 3000 ms timeout throws
                // SdkException.
                using (INotificationEvent added = listener.WaitForNotification(3000))
                {
                    Assert.True(added.IsImageEvent);
                    return added.StoredImageHandle;
                }
            }
        }

        [Fact]
        public void AllImagesListsEachCaptureInIdOrder()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                IStoredImageHandle first = Capture(camera), second = Capture(camera);
                // Back-to-back captures are expected to get consecutive ids, e.g. 7 then 8.
                Assert.Equal(first.Id + 1, second.Id);
                var images = camera.AllImages().ToList();
                // Comparing the sorted ids with the listed ids shows that AllImages returns them
                // in ascending order.
                Assert.Equal(images.Select(i => i.Id).OrderBy(id => id), images.Select(i => i.Id));
                Assert.Equal(images.Count, images.Select(i => i.Filename).Distinct().Count());
                Assert.Equal(images.Count, images.Select(i => i.Date).Distinct().Count());
                IStoredImageHandle listed = images.Single(i => i.Id == second.Id);
                Assert.Equal(second.Filename, listed.Filename);
                Assert.Equal(second.Date, listed.Date);
                Assert.Equal(DeviceMask.Sd, listed.Device);
                // The listed handles and the two captured handles are all disposed here.
                foreach (var image in images.Concat(new[] { first, second }))
                {
                    image.Dispose();
                }
            }
        }

        [Fact]
        public void BasicImageInfoShowsTheSettingsOfTheCaptureAndItsRating()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                uint iso = PropertyId(camera, "ISO"), shutter = PropertyId(camera, "Shutter");
                // ISO 800 and a 0.5 s shutter are set before the capture and changed right after
                // it. The info must therefore show the values at capture time, not the camera's
                // current ones.
                camera.SetProperty(iso, Helpers.Enum(800));
                camera.SetProperty(shutter, new PropertyValue(PropertyType.Float64) { FloatValue = 0.5 });
                using (IStoredImageHandle image = Capture(camera))
                {
                    camera.SetProperty(iso, Helpers.Enum(100));
                    camera.SetProperty(shutter, camera.PropertySpec(shutter).Default);
                    image.RateImage(StarRating.FourStars);
                    IImageFileBasicInfo info = image.BasicImageInfo();
                    Assert.Equal(800u, info.Iso);
                    Assert.Equal(0.5f, info.Shutter);
                    // The stored image is 600 by 400 pixels; the preview and tile tests below rely
                    // on these sizes.
                    Assert.Equal(600, info.ImageWidth);
                    Assert.Equal(400, info.ImageHeight);
                    Assert.Equal(600u * 400 * 3 + 15, info.ImageSize);
                    Assert.Equal(image.Filename, info.Name);
                    Assert.Equal(image.Date, info.TimeStamp);
                    Assert.Equal((uint)StarRating.FourStars, info.Rating);
                }
            }
        }

        [Fact]
        public void PreviewIsScaledFromTheImageWithinThePreviewSize()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (IStoredImageHandle first = Capture(camera), second = Capture(camera))
            using (IPreview preview = first.Preview(ImageFormat.RGB24), other = second.Preview(ImageFormat.RGB24))
            {
                // The width is fitted to 320 and the height keeps the aspect: 400 × 320 / 600 =
                // 213.3, which truncates to 213.
                Assert.Equal(320u, preview.DestinationWidth);
                Assert.Equal(213u, preview.DestinationHeight);
                Assert.Equal(ImageBufferType.Preview, preview.BufferType);
                Assert.Equal(ImageFormat.RGB24, preview.Format);
                Assert.Equal(first.Id, preview.ImageId);
                Assert.False(preview.HasErrors);
                // RGB24 uses 3 bytes per pixel: 320 × 213 × 3 = 204480.
                Assert.Equal(320ul * 213 * 3, preview.Data.Size);
                // Previews of two different captures must differ, which shows the data comes from
                // each image.
                Assert.NotEqual(Bytes(preview), Bytes(other));
                // An unsupported format doesn't throw. The preview still arrives, with error flags
                // and empty data.
                using (IPreview jpeg = first.Preview(ImageFormat.JPEG))
                {
                    Assert.True(jpeg.HasErrors);
                    Assert.Equal(ImageFileErrorFlags.UnsupportedFormat, jpeg.Errors);
                    Assert.Contains("UnsupportedFormat", jpeg.GetErrorString());
                    Assert.Equal(0ul, jpeg.Data.Size);
                }
            }
        }

        [Fact]
        public void TileIsCutFromTheImageAtTheRequestedScale()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (IStoredImageHandle image = Capture(camera))
            {
                // The 200 × 100 source tile at scale 0.5 becomes 100 × 50, which is 100 × 50 × 3 =
                // 15000 RGB24 bytes.
                using (ITile tile = image.Tile(new TileRequest { X = 100, Y = 50, Width = 200, Height = 100, Scale = 0.5f }))
                {
                    Assert.Equal(new uint[] { 100, 50, 200, 100 }, new[] { tile.SourceOffsetX, tile.SourceOffsetY, tile.SourceWidth, tile.SourceHeight });
                    Assert.Equal(0.5f, tile.ScaleFactor);
                    Assert.Equal(100u, tile.DestinationWidth);
                    Assert.Equal(50u, tile.DestinationHeight);
                    Assert.Equal(ImageBufferType.Tile, tile.BufferType);
                    Assert.Equal(100ul * 50 * 3, tile.Data.Size);
                }
                // X = 500 plus a width of 200 reaches 700, past the 600-pixel image width. With
                // the default scale of 1, the request fails with empty data instead of throwing.
                using (ITile outside = image.Tile(new TileRequest { X = 500, Y = 0, Width = 200, Height = 100 }))
                {
                    Assert.Equal(ImageFileErrorFlags.RequestFailed, outside.Errors);
                    Assert.Equal(0ul, outside.Data.Size);
                }
            }
        }

        [Fact]
        public void RequestImageAsyncSavesTheFullImageOnTheHost()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (IStoredImageHandle image = Capture(camera))
            using (var listener = new Listener())
            {
                listener.EnableNotification(camera, EventType.CameraImageReady);
                image.RequestImageAsync();
                // The first event after the request is taken as the full image; a timeout after
                // 3000 ms throws SdkException.
                using (INotificationEvent ready = listener.WaitForNotification(3000))
                using (IFullImage full = ready.FullImage)
                {
                    Assert.Equal(image.Id, ready.ImageId);
                    Assert.True(ready.HasImageFilename);
                    Assert.Equal(full.FileName, ready.ImageFilename);
                    // GetDirectoryName drops the trailing separator that GetFullPath keeps on the
                    // temp path, so "/" is appended before comparing.
                    Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetDirectoryName(full.FileName) + "/");
                    Assert.Equal((long)full.Data.Size, new FileInfo(full.FileName).Length);
                    Assert.Equal(File.ReadAllBytes(full.FileName), Bytes(full));
                    // An event that carries the full image has no preview.
                    Assert.Null(ready.Preview);
                    // The received file is removed so the temp directory isn't left with test
                    // images.
                    File.Delete(full.FileName);
                }
            }
        }

        [Fact]
        public void DeleteImageRemovesItFromTheCamera()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (IStoredImageHandle image = Capture(camera))
            using (var listener = new Listener())
            {
                // This notification is enabled for every camera, not just this one.
                listener.EnableNotification(EventType.CameraImageRemoved);
                image.DeleteImage();
                using (INotificationEvent removed = listener.WaitForNotification(3000))
                {
                    Assert.Equal(image.Id, removed.ImageId);
                }
                Assert.DoesNotContain(image.Id, camera.AllImages().Select(i => i.Id));
                // After deletion, requests on the same handle fail with SdkException.
                Assert.Throws<SdkException>(() => image.RequestPreviewAsync());
            }
        }

        [Fact]
        public void SetHostStorageCapacitySetsTheHostStorageProperty()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                uint capacity = PropertyId(camera, "Host Storage Capacity");
                // The capacity set here is read back through the "Host Storage Capacity" property.
                camera.SetHostStorageCapacity(2048);
                Assert.Equal(2048, camera.Property(capacity).IntValue);
                camera.SetHostStorageCapacity(0);
                using (IStoredImageHandle image = Capture(camera))
                {
                    // With a capacity of 0, the full-image request fails at once with
                    // kErrorImageReceiverAborted.
                    Assert.Equal(ErrorCode.kErrorImageReceiverAborted, Assert.Throws<SdkException>(() => image.RequestImageAsync()).ErrorCode);
                }
                // Leaves the capacity non-zero again after the zero that made the request fail.
                camera.SetHostStorageCapacity(1024);
            }
        }
    }
}
