using System;


namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Packages common error status properties for any image file or image file component related object.
    /// </summary>
    public interface IImageFileCommon
    {
        /// <summary>
        /// The camera-managed image Id associated with this image file.
        /// </summary>
        uint ImageId { get; }

        /// <summary>
        /// Indicates whether the error flags are set for this data element.
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// Collection of bitwise flags indicating all error conditions, including none.
        /// </summary>
        ImageFileErrorFlags Errors { get; }

        /// <summary>
        /// Retrieves a string-form description of all error conditions specified for this data element.
        /// </summary>
        /// <returns></returns>
        string GetErrorString();

    }





    /// <summary>
    /// Provides access to an image buffer containing the data indicated by <see cref="Format"/>, which
    /// has been downloaded (or retrieved) or delcared in that buffer. Derived interfaces may
    /// specialize for the data contanied in the buffer.
    /// </summary>
    public interface IImageBuffer : IDisposable
    {
        /// <summary>
        /// Retrieves a reference to the buffer containing the image data.
        /// </summary>
        /// <remarks>
        /// The contents of the buffer depend on the object type or provenance. A
        /// preview from an <see cref="IStoredImageHandle"/> may declare a <see cref="NativeMemoryRef"/>
        /// filled with a jpeg image, whereas an <see cref="ILiveView"/> declares access to a buffer filled with
        /// a bitmap in a camera-dependent format. Further, some camera models have different available formats for
        /// individual objects.
        /// </remarks>
        NativeMemoryRef Data { get; }


        /// <summary>
        /// Declares the format of the <see cref="Data"/> buffer returned by this object, usually
        /// specified by the time the buffer in question was written. Ensure the buffer format specifier
        /// agrees with your namual buffer declaration when creating your buffer and using a
        /// a source object, such as <see cref="IStoredImageHandle.Preview(ImageFormat, uint)"/>
        /// (<see cref="IStoredImageHandle"/>).
        /// </summary>
        ImageFormat Format { get; }


        /// <summary>
        /// Declares the exact content of the pre-allocated <see cref="Data"/> buffer, which
        /// may be a preview, tile, live view, or for IIQ/native camera data, just the buffer
        /// of data.
        /// </summary>
        ImageBufferType BufferType { get; }

    }



    /// <summary>
    /// Describes a preview or tile as a frame in the final image, including its source
    /// and destination widths and heights in pixels.
    /// </summary>
    /// <remarks>
    /// Like its parent, the different downloaded buffers this interface fronts differ depending
    /// on the camera's firmware and/or hardware capabilities. They also may differ in pixel data
    /// format, not just size or buffer byte count.
    /// </remarks>
    public interface IImageBufferFrame : IImageBuffer, IDisposable
    {
        /// <summary>
        /// Width in destination pixels of this image buffer.
        /// </summary>
        uint DestinationWidth { get; }

        /// <summary>
        /// Height in destination pixels of this image buffer.
        /// </summary>
        uint DestinationHeight { get; }
    }



    /// <summary>
    /// Camera properties relevant to the manipulation of image buffers.
    /// </summary>
    public interface ICameraCapabilities
    {
        /// <summary>
        /// Returns the maximum number of pixels that can be transferred as a
        /// preview from the camera.
        /// </summary>
        /// <returns>Total number of pixels (width x height).</returns>
        uint GetMaxNoPixelsPreview();

        /// <summary>
        /// Retrieves the total number of pixel internally allocated to the tiling logic.
        /// Some camera models implement both preview and full images using a tiling system.
        /// </summary>
        /// <returns>Total number of pixels (width x height).</returns>
        uint GetMaxNoPixelsTile();
    }


    /// <summary>
    /// Contains methods for accessign a camera's live view downloaded image buffer and
    /// retrieving relevant informaiton about it.
    /// </summary>
    public interface ILiveView : IImageBufferFrame, IImageBuffer, IDisposable
    { 

        /// <summary>
        /// Declares the quality setting, in camera-model-dependent units, of the live view
        /// object associated with this calss.
        /// </summary>
        uint CompressionQuality { get; }

        /// <summary>
        /// Specifies whether this live view object can contain lossy data.
        /// </summary>
        bool IsCompressed { get; }

        /// <summary>
        /// Declares the region of the current live view that is contained within this live
        /// view object (as a cropped region of the full live view image).
        /// </summary>
        ValueRect SourceCrop { get; }

        /// <summary>
        /// Declares the region that this lioe view object was requested to crop but might not
        /// contain because it could not be acquired.
        /// </summary>
        ValueRect RequestedCrop { get; }

        /// <summary>
        /// Declares the full uncropped size of the camera's sensor in live view. Some cameras
        /// may have more than one key area, but this one is very likely the relevant frame size you care about.
        /// </summary>
        ValueArea SourceFullImageSize { get; }
    }




    /// <summary>
    /// One notification delivered by the SDK. Which members carry data depends on the kind of
    /// event. The Is*Event checks correspond to the non-Invalid EventCategory values. HasCamera and
    /// HasImageFilename tell whether Camera and ImageFilename are meaningful for this event.
    /// CameraId, PropertyId and TransferProgressPercent are nullable, so read HasValue before
    /// Value, since Value on a null int? or uint? throws InvalidOperationException. Per its own
    /// description, CameraId applies when property change notification is in use. The event is
    /// IDisposable, and so are several of its media members (Preview, Tile, LiveView, FullImage,
    /// StoredImageHandle). Redeclaring ToString makes the short description part of the contract,
    /// and an implementing class's public ToString override satisfies it.
    /// </summary>
    public interface INotificationEvent : IDisposable
    {
        /// <summary>
        /// Declares the subtype of this notification event.
        /// </summary>
        BaseEventType Type { get; }


        /// <summary>
        /// Boolean flag indicating the event is associated with a file
        /// on disk or camera bay.
        /// </summary>
        bool HasImageFilename { get; }


        /// <summary>
        /// Camera-managed image id associated with the event notification.
        /// </summary>
        uint ImageId { get; }


        /// <summary>
        /// Boolean check for a valid camera object association in the event notification.
        /// </summary>
        bool HasCamera { get; }


        /// <summary>
        /// Camera object associated with the event notification.
        /// </summary>
        Camera Camera { get; }


        /// <summary>
        /// Camera identifier number (valid when property change notification in use).
        /// </summary>
        int? CameraId { get; }


        /// <summary>
        /// Property identifier number (valid when discribing property in a property event).
        /// </summary>
        uint? PropertyId { get; }


        /// <summary>
        /// Boolean check for CameraEvent category.
        /// </summary>
        bool IsCameraEvent { get; }


        /// <summary>
        /// Boolean check for SdkEvent (like a hot-plug notification).
        /// </summary>
        bool IsSdkEvent { get; }


        /// <summary>
        /// Boolean check for PropertyChange event category.
        /// </summary>
        bool IsPropertyEvent { get; }


        /// <summary>
        /// Boolean check for transfer event category.
        /// </summary>
        bool IsTransferEvent { get; }


        /// <summary>
        /// Boolean check for image event category.
        /// </summary>
        bool IsImageEvent { get; }


        /// <summary>
        /// Camera-specific image metadata.
        /// </summary>
        IImageFileBasicInfo BasicImageInfo { get; }


        /// <summary>
        /// A preview image buffer.
        /// </summary>
        IPreview Preview { get; }


        /// <summary>
        /// A tile image buffer.
        /// </summary>
        ITile Tile { get; }


        /// <summary>
        /// A live view image buffer.
        /// </summary>
        ILiveView LiveView { get; }


        /// <summary>
        /// A full image buffer.
        /// </summary>
        IFullImage FullImage { get; }


        /// <summary>
        /// An image handle object that fronts the stored image.
        /// </summary>
        IStoredImageHandle StoredImageHandle { get; }

        
        /// <summary>
        /// An information object that contains device description information.
        /// </summary>
        CameraInfo CameraInfo { get; }


        /// <summary>
        /// Progress in percent of a network transfer.
        /// </summary>
        int? TransferProgressPercent { get; }


        /// <summary>
        /// Name of image file stored on host in File-Save mode.
        /// </summary>
        string ImageFilename { get; }


        /// <summary>
        /// Declares the queueing strategy used on the camera end. Helpul when
        /// transfering notification messages to a processing thread on the receiving end.
        /// </summary>
        QueueingStrategy QueueMode { get; }

        
        /// <summary>
        /// Short form description of the message and basic of its contents.
        /// </summary>
        /// <returns>A string-form short descriptin of this message.</returns>
        string ToString();
    }



    /// <summary>
    /// A media class that references a full image buffer and its associated local filename,
    /// accessible via <see cref="FileName"/>.
    /// </summary>
    /// <remarks>
    /// This media class isn't exactly like all the otehrs. First, it can only be acquired via
    /// a saved file in host-save file mode.
    /// </remarks>
    public interface IFullImage : IImageBuffer, IDisposable
    {

        /// <summary>
        /// A fully qualified local filename path for this promary full image.
        /// </summary>
        string FileName { get; }

    
        /// <summary>
        /// A counter indicating the total time it took to transfer this image file from the camera to
        /// your software.
        /// </summary>
        uint TransferTimeTotalMs { get; }


        /// <summary>
        /// A counter indicating how much time it took just to transfer the image content to
        /// your software, excluding any inter-protocol packet delay.
        /// </summary>
        uint TransferTimePayloadMs { get; }
    }








    /// <summary>
    /// A media class that contains primary image-related data about a specific stored full image in camera memory or
    /// on the transferred-file file system.
    /// </summary>
    /// <remarks>
    /// A quick reference: some of the properties may not contain data if the camera has not encoded that value or an
    /// unexpected error occurs when retrieving the data. The properties exposed here are not generally to be used
    /// in detailed color balance or image manipulation algorithms; for those, retrieve raw sensor data using the
    /// transfer format in combination with known camera properties (white balance, say) and knoewn, documented EXIF-analog
    /// values (documented in the relevant <see cref="IStoredImageHandle"/>).
    /// </remarks>
    public interface IImageFileBasicInfo
    {
        /// <summary>
        /// The f-stop of the camera when this image was captured. An analog to EXIF data better provided from
        /// the <see cref="IImageFileBasicInfo"/> file itself.
        /// </summary>
        float Aperture { get; }


        /// <summary>
        /// The shutter speed in seconds of fractions of seconds during which image exposure occurred. An analog to EXIF
        /// data better provided from the <see cref="IImageFileBasicInfo"/> file itself.
        /// </summary>
        float Shutter { get; }


        /// <summary>
        /// Horizontal focus point in pixels in arbitrary fraction of 0..1 relative to the encoded width of
        /// the full captured image.
        /// </summary>
        float FocusPointX { get; }


        /// <summary>
        /// Vertical focus point in pixels in arbitrary fraction of 0..1 relative to the encoded height of
        /// the full captured image.
        /// </summary>
        float FocusPointY { get; }


        /// <summary>
        /// The lens focal length at the moment of capture in mm or one-tenth mm depending on
        /// camera model.
        /// </summary>
        float FocalLength { get; }


        /// <summary>
        /// White balance value for the image associated with this media object.
        /// </summary>
        int WhiteBalance { get; }


        /// <summary>
        /// TIFF EXIF compression value for the image associated with this media object.
        /// </summary>
        int Compression { get; }


        /// <summary>
        /// TIFF EXIF orientation value for the image associated with this media object.
        /// </summary>
        int Orientation { get; }


        /// <summary>
        /// The full image width in pixels of the image captured.
        /// </summary>
        int ImageWidth { get; }


        /// <summary>
        /// The full image height in pixels of the image captured.
        /// </summary>
        int ImageHeight { get; }


        /// <summary>
        /// The ISO value used in the image captured.
        /// </summary>
        uint Iso { get; }


        /// <summary>
        /// Indicates the five-star rating of the image on the camera file system.
        /// </summary>
        uint Rating { get; }


        /// <summary>
        /// Indicates the time of image capture.
        /// </summary>
        uint TimeStamp { get; }


        /// <summary>
        /// The full image size in bytes. This is the exact size of the file in bytes itself.
        /// </summary>
        uint ImageSize { get; }


        /// <summary>
        /// The basename of the full image associated with this file info object.
        /// </summary>
        string Name { get; }
        


        /// <summary>
        /// Debug use, and in many cases in your own code.
        /// </summary>
        /// <returns>A string form summary of this media class' content.</returns>
        string ToString();
    }




    /// <summary>
    /// A media class that references objects that project the host software's connection and subscription state with the camera.
    /// </summary>
    /// <remarks>
    /// You can enable what images (or other data types) you get from the camera by opening a subscription for
    /// the desired data type. For example, calling <see cref="ILiveViewSubscription.Subscribe(ImageFormat)"/> on an object
    /// of this type will cause the camera to perodically send images to the owning connection's membership in the SDK.
    /// <para />
    /// Not all the properties
    /// in this mediea class are supported for all the derived types of media. See the derived interfaces for more information.
    /// </remarks>
    public interface ISubscription
    {
        /// <summary>
        /// Tests whether this camera supports this type of subscription.
        /// </summary>
        bool IsSupported { get; }


        /// <summary>
        /// Tests whether this media object has an open subscription.
        /// </summary>
        bool IsSubscribed { get; }


        /// <summary>
        /// Request a subscription of the type indicated by this media object.
        /// </summary>
        void Subscribe();


        /// <summary>
        /// End a subscription if one is active.
        /// </summary>
        void Unsubscribe();
    }




    /// <summary>
    /// A media class that references objects that project access to and management of previews on a stored image in your camera's memory system.
    /// </summary>
    /// <remarks>
    /// Use these objects to manage parameters for your preview images as well as to manage active subscription state. For example, to enable
    /// the camera to transfer preview and PreviewAvailable events whenever an image is captured, call:
    /// <code>
    /// IPreviewSubscription s = object->PreviewSubscription;
    /// if (!s->IsSupported) {
    ///   Console.WriteLine("Preview image transfer not supported by this camera model.");
    ///   return;
    /// }
    /// s->Subscribe(ImageFormat::RGB24);
    /// </code>
    /// This subscription will last until you unsubscribe or the camera indicates that it is no longer
    /// supported.
    /// </remarks>
    public interface IPreviewSubscription : ISubscription
    {
        /// <summary>
        /// Indicates the Pixel format to use subscribing for Preview Images.
        /// </summary>
        void Subscribe(ImageFormat imageFormat);


        /// <summary>
        /// Retrieves a list of available image format types.
        /// </summary>
        ImageFormat[] ImageFormatsSupported { get; }


        /// <summary>
        /// Returns the image format currently requested.
        /// </summary>
        ImageFormat Format { get; set; }

    }




    /// <summary>
    /// A media class that references objects that project access to and management of stored images in your camera's memory system.
    /// </summary>
    /// <remarks>
    /// The object instancer creates a local proxy object to be the owning object for your ability to manage individual images stored
    /// in camera memory or on the camera's transfer-capable file system.
    /// </remarks>
    public interface IStoredImageHandle : IDisposable
    {
        /// <summary>
        /// Declares the image identifier number of this media object. Ranges from 0 to 4000 or so
        /// depending on the camera model.
        /// </summary>
        uint Id { get; }


        /// <summary>
        /// Declares the date of the image associated with this media object.
        /// </summary>
        uint Date { get; }


        /// <summary>
        /// The camera filename of the image associated with this object. Useful for naming purposes.
        /// </summary>
        string Filename { get; }


        /// <summary>
        /// The device mask of the camera containing this stored image.
        /// </summary>
        DeviceMask Device { get; }


        /// <summary>
        /// Requests the mini-header basic image information on an image asynchronously.
        /// </summary>
        void RequestBasicImageInfoAsync();


        /// <summary>
        /// Acquires local image file information, probably extracted from the TIFF-header
        /// transferred/camera EXIF metadata on an image.
        /// </summary>
        /// <param name="timeoutMs">Timeout in milliseconds to wait before withdrawing the request. If
        /// zero, the wait value will be sct by the SDK.</param>
        /// <returns>Information object for basic image infomraiton requested.</returns>
        IImageFileBasicInfo BasicImageInfo(uint timeoutMs = 0);


        /// <summary>
        /// Requests an image asynchronously. This doesn't return a value as its
        /// result arrives as an event notification.
        /// </summary>
        void RequestImageAsync();


        /// <summary>
        /// Requests an image preview asynchronously. This doesn't return a value as its
        /// result arrives as an event notification.
        /// </summary>
        void RequestPreviewAsync(ImageFormat format = ImageFormat.RGB24);


        /// <summary>
        /// Requests an image preview synchronously. This method returns once the request has been
        /// answered and an <see cref="IPreview"/> media object has been created.
        /// </summary>
        /// <param name="format">The image file type to report for this media object.</param>
        /// <param name="timeoutMs">Duration in milliseconds to allow a response to arrive before
        /// opting out.</param>
        /// <returns>An <see cref="IPreview"/> media object containing the requested data.</returns>
        IPreview Preview(ImageFormat format, uint timeoutMs = 0);


        /// <summary>
        /// Requests an image tile described in the argument.
        /// </summary>
        /// <param name="tileArguments">Attributes of the required tile.</param>
        void RequestTileAsync(TileRequest tileArguments);
        

        /// <summary>
        /// Requests an image tile synchronously and returns a media object containing it.
        /// </summary>
        /// <param name="tileArguments">Attributes of the required tile.</param>
        /// <param name="timeoutMs">Duration in milliseconds to allow a response to arrive before
        /// opting out.</param>
        /// <returns>An <see cref="ITile"/> media object containing the requested data.</returns>
        ITile Tile(TileRequest tileArguments, uint timeoutMs = 0);

        /// <summary>
        /// Requests that the camera delete the image represented by this media class.
        /// </summary>
        void DeleteImage();


        /// <summary>
        /// Requests that the camera apply the indicated rating value to the image represented by
        /// this media class.
        /// </summary>
        /// <param name="rating"></param>
        void RateImage(StarRating rating);
    }




    /// <summary>
    /// A media class that references a preview buffer and common image file metadata.
    /// </summary>
    public interface IPreview : IImageBufferFrame, IImageBuffer, IDisposable, IImageFileCommon
    {
    }




    /// <summary>
    /// A media class that references a tile buffer and common image file metadata.
    /// </summary>
    public interface ITile : IImageBufferFrame, IImageBuffer, IDisposable, IImageFileCommon
    {

        /// <summary>
        /// The zero-based horizontal offset in pixels from left of the source image where this tile originated.
        /// </summary>
        uint SourceOffsetX { get; }


        /// <summary>
        /// The zerro-based vertical offset in pixels from top of the source image where this tile originated.
        /// </summary>
        uint SourceOffsetY { get; }


        /// <summary>
        /// The original width in pixels of this tile before scaling modifications.
        /// </summary>
        uint SourceWidth { get; }


        /// <summary>
        /// The original height in pixels of this tile before scaling modifications.
        /// </summary>
        uint SourceHeight { get; }


        /// <summary>
        /// The scaling factor applied to this tile before creating this image buffer.
        /// </summary>
        float ScaleFactor { get; }
    }




    /// <summary>
    /// A media class that extends the functionality of the <see cref="ISubscription"/> type to support
    /// how to manage live view content in the camera, using <see cref="ILiveView"/> media objects to transfer
    /// the actual content of the live view.
    /// </summary>
    public interface ILiveViewSubscription : ISubscription
    {
        /// <summary>
        /// Retrieves a list of available image format types.
        /// </summary>
        ImageFormat[] ImageFormatsSupported { get; }


        /// <summary>
        /// Request a live view subscription using the indicated image format.
        /// </summary>
        void Subscribe(ImageFormat imageFormat);


        /// <summary>
        /// Returns the image format currently requested.
        /// </summary>
        ImageFormat Format { get; set; }

        /// <summary>
        /// Property providing access to the LiveView crop rectangle.
        /// </summary>
        ValueRect Crop { get; set; }

        /// <summary>
        /// Property providing access to the preferred max dimension of live view images, used
        /// to scale the size of live view image data.
        /// </summary>
        uint PreferredMaxDimension { get; set; }

        /// <summary>
        /// Property providing access to the FullImageSize of live view image buffers. Each format
        /// may be different.
        /// </summary>
        ValueArea FullImageSize { get; }

        /// <summary>
        /// Property providing access to the Lightness value of live view, used also
        /// by the Bravo EVF HD to set the EVF's brightness level.
        /// </summary>
        float Lightness { get; set; }


        /// <summary>
        /// Resets the source rectangle to the full sensor area in the current camera operating mode.
        /// </summary>
        void ResetCrop();

        
        ///<summary>
        ///Sets the white point using a coordinate mapped to the relevant white point source image
        /// </summary>
        void SetWhiteBalancePoint(ValuePoint whitePoint);
    }
}
