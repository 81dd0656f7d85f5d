/*
 * Turns what a Listener receives into the public event and image types. NotificationEvent wraps
 * the event structure that WaitForNotification filled; each getter builds an empty CsC_ structure,
 * with CsC_String fields backed by a GcHandleCleaner scoped to that getter, lets native code fill
 * it by the event's handle id, and copies the results into a managed object before the cleaner
 * frees the backing handles. Carries turns the missing-buffer code into a null result. The buffer
 * classes point into native memory through NativeMemoryRef and, on Dispose, release their data id
 * with the release function each subclass passes in.
 */
using GARTARO.CameraSdk.CInterface;
using System;
using System.Collections.Generic;
using System.Text;
using static GARTARO.CameraSdk.CInterface.Notifications;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Where the bytes of an image buffer are in native memory, and how many there are. Valid until
    /// the buffer that hands it out is disposed.
    /// </summary>
    public class NativeMemoryRef
    {
        /// <summary>
        /// Stores the address and length as given; the bytes themselves stay in native memory and
        /// are not copied.
        /// </summary>
        internal NativeMemoryRef(IntPtr address, UInt64 size)
        {
            Address = address;
            Size = size;
        }

        /// <summary>Address of the first byte.</summary>
        public IntPtr Address { get; }

        /// <summary>Number of bytes.</summary>
        public UInt64 Size { get; }
    }

    /// <summary>
    /// Describes the camera a notification event tells about.
    /// </summary>
    public class CameraInfo
    {
        /// <summary>
        /// Reads the three strings at once, so the object stays usable after the getter's cleaner
        /// frees their handles; a string with no backing text becomes an empty string.
        /// </summary>
        internal CameraInfo(CsC_CameraInfo info)
        {
            // Convert.ToBoolean on the byte flag gives true for any nonzero value: 0 is false, 1
            // or 255 is true.
            IsValid = Convert.ToBoolean(info.mIsValid);
            // The integer is cast straight to the enum, so a value with no named member still
            // converts.
            Connection = (TetherConnection)info.mConnection;
            Name = info.mName.Cs_GetString() ?? "";
            Serial = info.mSerial.Cs_GetString() ?? "";
            IpAddress = info.mIpV4.Cs_GetString() ?? "";
        }

        /// <summary>Whether the information describes a camera.</summary>
        public bool IsValid { get; }

        /// <summary>Kind of connection to the camera.</summary>
        public TetherConnection Connection { get; }

        /// <summary>Name (model) of the camera.</summary>
        public string Name { get; }

        /// <summary>Serial number of the camera.</summary>
        public string Serial { get; }

        /// <summary>IPv4 address of the camera, empty for a USB camera.</summary>
        public string IpAddress { get; }
    }

    internal class ImageFileBasicInfo : IImageFileBasicInfo
    {
        /// <summary>
        /// Copies every field of the native basic information, so the result refers neither to
        /// native memory nor to the cleaner afterwards.
        /// </summary>
        internal ImageFileBasicInfo(CsC_ImageFileBasicInfo info)
        {
            Aperture = info.mAperture;
            Shutter = info.mShutter;
            FocusPointX = info.mFocusPointX;
            FocusPointY = info.mFocusPointY;
            FocalLength = info.mFocalLength;
            WhiteBalance = info.mWhiteBalance;
            Compression = info.mCompression;
            Orientation = info.mOrientation;
            ImageWidth = info.mImageWidth;
            ImageHeight = info.mImageHeight;
            Iso = info.mIso;
            Rating = info.mRating;
            TimeStamp = info.mTimeStamp;
            ImageSize = info.mImageSize;
            Name = info.mName.Cs_GetString() ?? "";
        }

        public float Aperture { get; }
        public float Shutter { get; }
        public float FocusPointX { get; }
        public float FocusPointY { get; }
        public float FocalLength { get; }
        public int WhiteBalance { get; }
        public int Compression { get; }
        public int Orientation { get; }
        public int ImageWidth { get; }
        public int ImageHeight { get; }
        public uint Iso { get; }
        public uint Rating { get; }
        public uint TimeStamp { get; }
        public uint ImageSize { get; }
        public string Name { get; }

        public override string ToString()
        {
            // With Name "A", 6000x4000, ImageSize 1000, Iso 400, Shutter 2, Aperture 8 and Rating
            // 3 this gives "A: 6000x4000, 1000 bytes, ISO 400, 2 s, f/8, rating 3".
            return $"{Name}: {ImageWidth}x{ImageHeight}, {ImageSize} bytes, ISO {Iso}, {Shutter} s, f/{Aperture}, rating {Rating}";
        }
    }

    /// <summary>
    /// An image buffer handed out with a notification event; disposing it releases its data id.
    /// </summary>
    internal abstract class ImageBuffer : IImageBufferFrame
    {
        /// <summary>
        /// Id native code uses for this buffer; passed to mRelease on Dispose.
        /// </summary>
        private readonly UInt32 mDataId;
        /// <summary>
        /// Release function chosen by the subclass for previews, tiles, live views or full images;
        /// it returns an SDK result code that Dispose checks.
        /// </summary>
        private readonly Func<UInt32, int> mRelease;
        private bool mReleased;

        protected ImageBuffer(UInt32 dataId, CsC_ImageBuffer buffer, Func<UInt32, int> release)
        {
            mDataId = dataId;
            mRelease = release;
            // Data refers into native memory that stays valid only until Dispose releases mDataId.
            Data = new NativeMemoryRef(buffer.mData, buffer.mDataSize);
            // The raw integers from the native buffer are cast straight to the enums without range
            // checks.
            Format = (ImageFormat)buffer.mFileType;
            BufferType = (ImageBufferType)buffer.mBufferType;
            DestinationWidth = buffer.mDstWidth;
            DestinationHeight = buffer.mDstHeight;
        }

        public NativeMemoryRef Data { get; }
        public ImageFormat Format { get; }
        public ImageBufferType BufferType { get; }
        public uint DestinationWidth { get; }
        public uint DestinationHeight { get; }

        public void Dispose()
        {
            // The lock makes checking and setting mReleased one step, so concurrent Dispose calls
            // release the id once.
            lock (mRelease)
            {
                if (!mReleased)
                {
                    // Set before calling release, so if release fails and throws, a later Dispose
                    // does not try again.
                    mReleased = true;
                    SdkException.ThrowOnNonSuccess(mRelease(mDataId));
                }
            }
        }
    }

    /// <summary>
    /// An image buffer of a stored image, with that image's error status.
    /// </summary>
    internal abstract class ImageFileBuffer : ImageBuffer, IImageFileCommon
    {
        protected ImageFileBuffer(UInt32 dataId, UInt32 imageId, UInt32 errorFlags, CsC_ImageBuffer buffer, Func<UInt32, int> release)
            : base(dataId, buffer, release)
        {
            ImageId = imageId;
            // Raw bits are cast to the flags enum; HasErrors is true for any nonzero value.
            Errors = (ImageFileErrorFlags)errorFlags;
        }

        public uint ImageId { get; }
        public bool HasErrors { get { return Errors != ImageFileErrorFlags.None; } }
        public ImageFileErrorFlags Errors { get; }

        public string GetErrorString()
        {
            List<string> names = new List<string>();
            // Collects the name of each defined flag other than None whose bits are all set in
            // Errors, in ascending value order; with two flags A and B set the result is "A, B",
            // and with none set it is the name of None.
            foreach (ImageFileErrorFlags flag in Enum.GetValues(typeof(ImageFileErrorFlags)))
            {
                if (flag != ImageFileErrorFlags.None && (Errors & flag) == flag)
                {
                    names.Add(flag.ToString());
                }
            }
            return names.Count == 0 ? ImageFileErrorFlags.None.ToString() : string.Join(", ", names);
        }
    }

    internal class Preview : ImageFileBuffer, IPreview
    {
        /// <summary>
        /// Passes the preview release function, so disposing this object releases its data id
        /// through CsC_NotificationEvent_ReleasePreview.
        /// </summary>
        internal Preview(CsC_PreviewBuffer preview)
            : base(preview.mDataId, preview.mImageId, preview.mErrorFlags, preview.mBuffer, Notifications.CsC_NotificationEvent_ReleasePreview)
        {
        }
    }

    internal class Tile : ImageFileBuffer, ITile
    {
        internal Tile(CsC_TileBuffer tile)
            : base(tile.mDataId, tile.mImageId, tile.mErrorFlags, tile.mBuffer, Notifications.CsC_NotificationEvent_ReleaseTile)
        {
            // Besides the common buffer fields, copies where the tile lies in the source image and
            // its scale from the same native buffer.
            SourceOffsetX = tile.mBuffer.mSrcOffsetX;
            SourceOffsetY = tile.mBuffer.mSrcOffsetY;
            SourceWidth = tile.mBuffer.mSrcWidth;
            SourceHeight = tile.mBuffer.mSrcHeight;
            ScaleFactor = tile.mBuffer.mScaleFactor;
        }

        public uint SourceOffsetX { get; }
        public uint SourceOffsetY { get; }
        public uint SourceWidth { get; }
        public uint SourceHeight { get; }
        public float ScaleFactor { get; }
    }

    internal class LiveView : ImageBuffer, ILiveView
    {
        internal LiveView(CsC_LiveViewBuffer liveView)
            : base(liveView.mDataId, liveView.mBuffer, Notifications.CsC_NotificationEvent_ReleaseLiveView)
        {
            CompressionQuality = liveView.mCompressionQuality;
            IsCompressed = Convert.ToBoolean(liveView.mIsCompressed);
            // The crop rectangles and full image size are converted into public value types by
            // Camera.ConvertFrom at construction.
            SourceCrop = Camera.ConvertFrom(liveView.mSourceCrop);
            RequestedCrop = Camera.ConvertFrom(liveView.mRequestedCrop);
            SourceFullImageSize = Camera.ConvertFrom(liveView.mSourceFullImageSize);
        }

        public uint CompressionQuality { get; }
        public bool IsCompressed { get; }
        public ValueRect SourceCrop { get; }
        public ValueRect RequestedCrop { get; }
        public ValueArea SourceFullImageSize { get; }
    }

    internal class FullImage : ImageBuffer, IFullImage
    {
        internal FullImage(CsC_FullImageBuffer fullImage)
            : base(fullImage.mDataId, fullImage.mBuffer, Notifications.CsC_NotificationEvent_ReleaseFullImage)
        {
            // The file name is read here, before the FullImage getter's cleaner frees its handle;
            // missing text becomes an empty string.
            FileName = fullImage.mFileName.Cs_GetString() ?? "";
            TransferTimeTotalMs = fullImage.mTransferTimeTotalMs;
            TransferTimePayloadMs = fullImage.mTransferTimePayloadMs;
        }

        public string FileName { get; }
        public uint TransferTimeTotalMs { get; }
        public uint TransferTimePayloadMs { get; }
    }

    /// <summary>
    /// A notification event received by a <see cref="Listener"/>; disposing it frees the event.
    /// </summary>
    internal class NotificationEvent : INotificationEvent
    {
        /// <summary>
        /// Filled by native code in WaitForNotification; its mHandleId identifies the event in
        /// every later native call, and the object itself is the lock Dispose takes.
        /// </summary>
        private readonly CsC_NotificationEventHandle mEvent;
        private bool mFreed;

        internal NotificationEvent(CsC_NotificationEventHandle eventHandle)
        {
            mEvent = eventHandle;
            // The event type is captured once, from the native type handle in the filled
            // structure.
            Type = new BaseEventType(eventHandle.mEventHandle);
        }

        /// <returns>Whether the event carries the part asked for; throws on any other error.</returns>
        private static bool Carries(int result)
        {
            // This code means the event lacks the requested part, so the getters return null; any
            // other code goes to ThrowOnNonSuccess, and Carries returns true once that returns.
            if (result == (int)ErrorCode.kErrorNotificationImageBufferNotFound)
            {
                return false;
            }
            SdkException.ThrowOnNonSuccess(result);
            return true;
        }

        public BaseEventType Type { get; }
        public bool HasImageFilename { get { return Convert.ToBoolean(mEvent.mHasImageFilename); } }
        public uint ImageId { get { return mEvent.mImageId; } }
        public bool HasCamera { get { return Convert.ToBoolean(mEvent.mHasCamId); } }
        /// <summary>
        /// Looks the camera up by id with Camera.ActiveCamera only when the event carries a camera
        /// id; otherwise null.
        /// </summary>
        public Camera Camera { get { return HasCamera ? Camera.ActiveCamera(mEvent.mCameraId) : null; } }
        /// <summary>
        /// Each nullable result is null when the matching flag byte in the event is zero;
        /// PropertyId, for example, is null unless IsPropertyEvent is true.
        /// </summary>
        public int? CameraId { get { return HasCamera ? mEvent.mCameraId : (int?)null; } }
        public uint? PropertyId { get { return IsPropertyEvent ? mEvent.mPropertyId : (uint?)null; } }
        public bool IsCameraEvent { get { return Convert.ToBoolean(mEvent.mIsCameraEvent); } }
        public bool IsSdkEvent { get { return Convert.ToBoolean(mEvent.mIsSdkEvent); } }
        public bool IsPropertyEvent { get { return Convert.ToBoolean(mEvent.mIsPropertyEvent); } }
        public bool IsTransferEvent { get { return Convert.ToBoolean(mEvent.mIsTransferEvent); } }
        public bool IsImageEvent { get { return Convert.ToBoolean(mEvent.mIsImageEvent); } }
        public int? TransferProgressPercent { get { return IsTransferEvent ? mEvent.mTransferProgress : (int?)null; } }
        public QueueingStrategy QueueMode { get { return (QueueingStrategy)mEvent.mQueueMode; } }

        public IImageFileBasicInfo BasicImageInfo
        {
            get
            {
                // A cleaner per call keeps the name string's handle and callbacks alive during the
                // native call; the ImageFileBasicInfo constructor copies the name before the using
                // block ends, since the return value is computed before Dispose runs.
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(BasicImageInfo)))
                {
                    CsC_ImageFileBasicInfo info = new CsC_ImageFileBasicInfo() { mName = new CsC_String(new StringBuilder(), gca) };
                    return Carries(Notifications.CsC_NotificationEvent_BasicImageInfo(mEvent.mHandleId, info)) ? new ImageFileBasicInfo(info) : null;
                }
            }
        }

        public IPreview Preview
        {
            get
            {
                // A preview has no strings, so no cleaner is needed; each read of this property
                // calls native code again and returns a new object, which the caller disposes to
                // release the buffer.
                CsC_PreviewBuffer preview = new CsC_PreviewBuffer();
                return Carries(Notifications.CsC_NotificationEvent_Preview(mEvent.mHandleId, preview)) ? new Preview(preview) : null;
            }
        }

        public ITile Tile
        {
            get
            {
                CsC_TileBuffer tile = new CsC_TileBuffer();
                return Carries(Notifications.CsC_NotificationEvent_Tile(mEvent.mHandleId, tile)) ? new Tile(tile) : null;
            }
        }

        public ILiveView LiveView
        {
            get
            {
                CsC_LiveViewBuffer liveView = new CsC_LiveViewBuffer();
                return Carries(Notifications.CsC_NotificationEvent_LiveView(mEvent.mHandleId, liveView)) ? new LiveView(liveView) : null;
            }
        }

        public IFullImage FullImage
        {
            get
            {
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(FullImage)))
                {
                    CsC_FullImageBuffer fullImage = new CsC_FullImageBuffer(gca);
                    return Carries(Notifications.CsC_NotificationEvent_FullImage(mEvent.mHandleId, fullImage)) ? new FullImage(fullImage) : null;
                }
            }
        }

        public IStoredImageHandle StoredImageHandle
        {
            get
            {
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(StoredImageHandle)))
                {
                    // The handle object is built inside the using block, while the filename
                    // string's backing handle is still allocated.
                    CsC_StoredImageHandle handle = new CsC_StoredImageHandle(gca);
                    return Carries(Notifications.CsC_NotificationEvent_StoredImageHandle(mEvent.mHandleId, handle)) ? new StoredImageHandle(handle) : null;
                }
            }
        }

        public CameraInfo CameraInfo
        {
            get
            {
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(CameraInfo)))
                {
                    // All three strings must exist before the call, so native code has Set
                    // callbacks for the name, serial number and IPv4 address.
                    CsC_CameraInfo info = new CsC_CameraInfo()
                    {
                        mName = new CsC_String(new StringBuilder(), gca),
                        mSerial = new CsC_String(new StringBuilder(), gca),
                        mIpV4 = new CsC_String(new StringBuilder(), gca)
                    };
                    return Carries(Notifications.CsC_NotificationEvent_GetCameraInfo(mEvent.mHandleId, info)) ? new CameraInfo(info) : null;
                }
            }
        }

        public string ImageFilename
        {
            get
            {
                using (GcHandleCleaner gca = new GcHandleCleaner(nameof(ImageFilename)))
                {
                    CsC_String filename = new CsC_String(new StringBuilder(), gca);
                    // Null when the event carries no file name; otherwise the text is read before
                    // the cleaner frees it.
                    return Carries(Notifications.CsC_NotificationEvent_ImageFilename(mEvent.mHandleId, filename)) ? filename.Cs_GetString() : null;
                }
            }
        }

        public override string ToString()
        {
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(ToString)))
            {
                CsC_String desc = new CsC_String(new StringBuilder(), gca);
                // Unlike the getters above, this has no null result: any failure throws.
                SdkException.ThrowOnNonSuccess(Notifications.CsC_NotificationEvent_ToString(mEvent.mHandleId, desc));
                return desc.Cs_GetString();
            }
        }

        public void Dispose()
        {
            // Locked on the event structure; mFreed is set before the native free, so a second
            // Dispose, or one after a failed free, makes no native call.
            lock (mEvent)
            {
                if (!mFreed)
                {
                    mFreed = true;
                    SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_FreeNotificationEvent(mEvent.mHandleId));
                }
            }
        }
    }
}
