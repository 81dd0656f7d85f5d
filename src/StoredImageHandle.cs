using GARTARO.CameraSdk.CInterface;
using System;
using System.Diagnostics;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// The part of a stored image that <see cref="IStoredImageHandle.RequestTileAsync"/> asks for.
    /// </summary>
    public class TileRequest
    {
        /// <summary>Left edge of the tile in the image, in pixels.</summary>
        public uint X { get; set; }

        /// <summary>Top edge of the tile in the image, in pixels.</summary>
        public uint Y { get; set; }

        /// <summary>Width of the tile in the image, in pixels.</summary>
        public uint Width { get; set; }

        /// <summary>Height of the tile in the image, in pixels.</summary>
        public uint Height { get; set; }

        /// <summary>Scale from the image's pixels to the tile's.</summary>
        public float Scale { get; set; } = 1;

        /// <summary>Format of the tile's data.</summary>
        public ImageFormat Format { get; set; } = ImageFormat.RGB24;
    }

    /// <summary>
    /// Fronts an image stored on the camera. Its results arrive as <see cref="EventType.CameraImageReady"/> notifications.
    /// </summary>
    public class StoredImageHandle : IStoredImageHandle
    {
        private readonly int mHandleId;
        private readonly int mCameraId;
        private readonly object mDisposeMutex = new object();
        private bool mDisposed;

        internal StoredImageHandle(CsC_StoredImageHandle handle)
        {
            mHandleId = handle.mHandleId;
            mCameraId = handle.mCameraId;
            Id = handle.mImageId;
            Date = handle.mDate;
            Device = (DeviceMask)handle.mDevice;
            Filename = handle.mFilename.Cs_GetString() ?? "";
        }

        /// <inheritdoc/>
        public uint Id { get; }

        /// <inheritdoc/>
        public uint Date { get; }

        /// <inheritdoc/>
        public string Filename { get; }

        /// <inheritdoc/>
        public DeviceMask Device { get; }

        /// <inheritdoc/>
        public void RequestBasicImageInfoAsync()
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_RequestBasicImageInfoAsync(mHandleId));
        }

        /// <inheritdoc/>
        public void RequestImageAsync()
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_RequestImageAsync(mHandleId));
        }

        /// <inheritdoc/>
        public void RequestPreviewAsync(ImageFormat format = ImageFormat.RGB24)
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_RequestPreviewAsync(mHandleId, (int)format));
        }

        /// <inheritdoc/>
        public void RequestTileAsync(TileRequest tileArguments)
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_RequestTileAsync(mHandleId,
                tileArguments.X, tileArguments.Y, tileArguments.Width, tileArguments.Height, tileArguments.Scale, (int)tileArguments.Format));
        }

        /// <inheritdoc/>
        public IImageFileBasicInfo BasicImageInfo(uint timeoutMs = 0)
        {
            return Await(RequestBasicImageInfoAsync, e => e.BasicImageInfo, timeoutMs);
        }

        /// <inheritdoc/>
        public IPreview Preview(ImageFormat format, uint timeoutMs = 0)
        {
            return Await(() => RequestPreviewAsync(format), e => e.Preview, timeoutMs);
        }

        /// <inheritdoc/>
        public ITile Tile(TileRequest tileArguments, uint timeoutMs = 0)
        {
            return Await(() => RequestTileAsync(tileArguments), e => e.Tile, timeoutMs);
        }

        /// <summary>
        /// Makes the request, then waits through a listener of its own for the
        /// <see cref="EventType.CameraImageReady"/> of this image that carries the part asked for.
        /// </summary>
        /// <exception cref="SdkException">With <see cref="ErrorCode.kErrorNotificationTimeOut"/> when it did not come in time.</exception>
        private T Await<T>(Action request, Func<INotificationEvent, T> part, uint timeoutMs) where T : class
        {
            using (Listener listener = new Listener())
            {
                listener.EnableCameraNotification(mCameraId, EventType.CameraImageReady);
                request();
                Stopwatch watch = Stopwatch.StartNew();
                while (true)
                {
                    uint left = timeoutMs == 0 ? 0 : (uint)Math.Max(1, timeoutMs - watch.ElapsedMilliseconds);
                    using (INotificationEvent ev = listener.WaitForNotification(left))
                    {
                        T result = ev.ImageId == Id ? part(ev) : null;
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void DeleteImage()
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_DeleteImage(mHandleId));
        }

        /// <inheritdoc/>
        public void RateImage(StarRating rating)
        {
            SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_RateImage(mHandleId, (int)rating));
        }

        /// <summary>
        /// Releases the native handle.
        /// </summary>
        public void Dispose()
        {
            lock (mDisposeMutex)
            {
                if (!mDisposed)
                {
                    mDisposed = true;
                    SdkException.ThrowOnNonSuccess(CInterface.StoredImageHandle.CsC_StoredImageHandle_Release(mHandleId));
                }
            }
        }
    }
}
