/*
 * Tests the three camera subscriptions reached through camera.Subscriptions: previews, live view
 * and full images. Each test subscribes, enables the matching event types on a Listener, then
 * triggers a capture or waits for frames, and inspects the buffer the event carries. Afterwards it
 * unsubscribes and checks that a further capture or wait times out with an SdkException. NextFrame
 * is the shared step that takes one live-view frame and copies its bytes out before the frame is
 * disposed.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static GARTARO.CameraSdk.Tests.Helpers;

namespace GARTARO.CameraSdk.Tests
{
    public class SubscriptionTests
    {
        [Fact]
        public void PreviewSubscriptionSendsAPreviewOfEachCapture()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                IPreviewSubscription previews = camera.Subscriptions.Previews;
                Assert.True(previews.IsSupported);
                Assert.Equal(new[] { ImageFormat.RGB24 }, previews.ImageFormatsSupported);
                // JPEG isn't among ImageFormatsSupported, so subscribing with it must fail with
                // kErrorIncompatibleSubscriptionOptions and leave the subscription off.
                Assert.Equal(ErrorCode.kErrorIncompatibleSubscriptionOptions, Assert.Throws<SdkException>(() => previews.Subscribe(ImageFormat.JPEG)).ErrorCode);
                Assert.False(previews.IsSubscribed);
                previews.Subscribe(ImageFormat.RGB24);
                Assert.True(previews.IsSubscribed);
                Assert.Equal(ImageFormat.RGB24, previews.Format);
                listener.EnableNotification(camera, EventType.CameraImageReady);
                camera.TriggerCapture();
                using (INotificationEvent ready = listener.WaitForNotification(3000))
                using (IPreview preview = ready.Preview)
                {
                    Assert.Equal(ready.ImageId, preview.ImageId);
                    Assert.Equal(ImageFormat.RGB24, preview.Format);
                    Assert.Equal(ImageBufferType.Preview, preview.BufferType);
                    // RGB24 takes three bytes per pixel, so the size is width × height × 3; a
                    // 400×300 preview, for example, would hold 360000 bytes.
                    Assert.Equal(preview.DestinationWidth * preview.DestinationHeight * 3, preview.Data.Size);
                }
                previews.Unsubscribe();
                Assert.False(previews.IsSubscribed);
                camera.TriggerCapture();
                // Once unsubscribed, a capture must no longer bring CameraImageReady within 200
                // ms.
                Assert.Throws<SdkException>(() => listener.WaitForNotification(200));
            }
        }

        /// <summary>
        /// Waits through WaitFor for a CameraNewLiveViewImage event and copies the frame with the
        /// Helpers Bytes function. It disposes the live view before the event. The out parameter
        /// still returns that disposed ILiveView, and callers read only its format, buffer type,
        /// crop and size fields.
        /// </summary>
        private static byte[] NextFrame(Listener listener, out ILiveView liveView)
        {
            using (INotificationEvent ev = WaitFor(listener, EventType.CameraNewLiveViewImage))
            {
                liveView = ev.LiveView;
                byte[] bytes = Bytes(liveView);
                liveView.Dispose();
                return bytes;
            }
        }

        [Fact]
        public void LiveViewSendsFramesOfTheCropScaledAndLightened()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                ILiveViewSubscription live = camera.Subscriptions.LiveView;
                listener.EnableNotification(camera, EventType.CameraLiveViewStarted);
                listener.EnableNotification(camera, EventType.CameraNewLiveViewImage);
                listener.EnableNotification(camera, EventType.CameraLiveViewStopped);
                // The full image is 800 pixels wide, and the crop and bounds checks below are
                // chosen against that width.
                Assert.Equal(800u, live.FullImageSize.Width);
                live.Crop = new ValueRect { Pos = new ValuePoint { X = 100, Y = 50 }, Size = new ValueArea { Width = 400, Height = 300 } };
                Assert.Equal(new[] { 100, 50 }, new[] { live.Crop.Pos.X, live.Crop.Pos.Y });
                Assert.Equal(new[] { 400u, 300u }, new[] { live.Crop.Size.Width, live.Crop.Size.Height });
                // A crop starting at X 700 and 200 wide would end at 900, past the 800-pixel
                // width, so setting it must throw.
                Assert.Throws<SdkException>(() => live.Crop = new ValueRect { Pos = new ValuePoint { X = 700 }, Size = new ValueArea { Width = 200, Height = 10 } });
                // The 400×300 crop is scaled by 200/400 to 200×150 to meet the preferred maximum,
                // as the first frame's destination size confirms.
                live.PreferredMaxDimension = 200;
                Assert.Equal(200u, live.PreferredMaxDimension);
                live.Subscribe(ImageFormat.RGB24);
                // Frames are read only after CameraLiveViewStarted has arrived.
                WaitFor(listener, EventType.CameraLiveViewStarted).Dispose();

                ILiveView frame;
                byte[] bright = NextFrame(listener, out frame);
                Assert.Equal(ImageFormat.RGB24, frame.Format);
                Assert.Equal(ImageBufferType.LiveView, frame.BufferType);
                // SourceCrop must echo the crop set above, and its height is compared with
                // RequestedCrop instead of a fixed value.
                Assert.Equal(new[] { 100, 50, 400 }, new[] { frame.SourceCrop.Pos.X, frame.SourceCrop.Pos.Y, (int)frame.SourceCrop.Size.Width });
                Assert.Equal(frame.SourceCrop.Size.Height, frame.RequestedCrop.Size.Height);
                Assert.Equal(live.FullImageSize.Height, frame.SourceFullImageSize.Height);
                Assert.Equal(200u, frame.DestinationWidth);
                Assert.Equal(150u, frame.DestinationHeight);

                live.Lightness = 0.25f;
                Assert.Equal(0.25f, live.Lightness);
                // Frames queued before the lightness change are taken with 1 ms waits until one
                // throws, so the next frame reflects lightness 0.25.
                try
                {
                    while (true) listener.WaitForNotification(1).Dispose(); // the frames made before
                }
                catch (SdkException) { }
                byte[] dark = NextFrame(listener, out frame);
                // The darkened frame's byte sum must be less than half of the bright frame's sum.
                Assert.True(dark.Sum(b => b) * 2 < bright.Sum(b => b));

                // ResetCrop must restore the full 800-wide image as the crop.
                live.ResetCrop();
                Assert.Equal(800u, live.Crop.Size.Width);
                live.SetWhiteBalancePoint(new ValuePoint { X = 10, Y = 20 });
                // X 800 lies one past the last column (0–799) of the image, so this point is
                // refused.
                Assert.Throws<SdkException>(() => live.SetWhiteBalancePoint(new ValuePoint { X = 800, Y = 0 }));
                // This one string pins every live-view setting at once: the reset crop, the
                // preferred maximum dimension, the lightness and the white balance point.
                Assert.Equal("LiveView subscribed, format 2, crop 0,0 800x600, preferred max dimension 200, full image size 800x600, lightness 0.25, white balance point 10,20", live.ToString());

                live.Unsubscribe();
                WaitFor(listener, EventType.CameraLiveViewStopped).Dispose();
                // After CameraLiveViewStopped and a short pause, a 200 ms wait must yield no
                // further event.
                System.Threading.Thread.Sleep(100);
                Assert.Throws<SdkException>(() => listener.WaitForNotification(200));
            }
        }

        [Fact]
        public void FullImageSubscriptionSavesEachCaptureOnTheHost()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                // Full images are written to a file on the host, and the test deletes that file
                // itself after checking it.
                ISubscription fullImages = camera.Subscriptions.FullImages;
                fullImages.Subscribe();
                listener.EnableNotification(camera, EventType.CameraImageReady);
                camera.TriggerCapture();
                using (INotificationEvent ready = listener.WaitForNotification(3000))
                using (IFullImage full = ready.FullImage)
                {
                    Assert.True(File.Exists(full.FileName));
                    // The file on disk must be exactly as long as Data.
                    Assert.Equal((long)full.Data.Size, new FileInfo(full.FileName).Length);
                    // The total transfer time includes the payload time, so it can't be smaller.
                    Assert.True(full.TransferTimeTotalMs >= full.TransferTimePayloadMs);
                    File.Delete(full.FileName);
                }
                fullImages.Unsubscribe();
                camera.TriggerCapture();
                Assert.Throws<SdkException>(() => listener.WaitForNotification(200));
            }
        }
    }
}
