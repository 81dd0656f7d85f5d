namespace GARTARO.CameraSdk
{

    /// <summary>
    /// Result codes returned by SDK operations.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// kNoError and kSuccess share 0. With duplicate values, Enum.ToString and Enum.GetName may
        /// return either name, so compare results by value, not by name.
        /// </summary>
        kNoError = 0,
        kSuccess = 0,
        /// <summary>
        /// Every failure is negative and zero is the only success value, so a result below zero
        /// covers all of them.
        /// </summary>
        kError = -1,
        kErrorReturnParameterTooSmall = -2,
        kErrorSdkNotOpen = -3,
        kErrorSdkNoFactory = -4,
        kErrorSdkFactoryError = -5,
        kErrorSdkNotYetImplemented = -6,
        kErrorSdkMissingBindingParameter = -7,
        kErrorSdkBindingMethodFailed = -8,
        kErrorSdkDataAlignmentFailure = -9,
        kErrorCameraNotOpen = -10,
        kErrorCameraNotFound = -11,
        kErrorCameraCouldNotConnect = -12,
        kErrorNoPropertyListFound = -13,
        /// <summary>
        /// The numbering has gaps, such as no -14 and jumps between groups. A native int with no
        /// matching member still casts to ErrorCode without error. In that case Enum.IsDefined
        /// returns false and ToString yields the bare number.
        /// </summary>
        kErrorCameraInvalidIpAddress = -15,
        kErrorCameraInitializationFailed = -16,
        kErrorCameraOpenFailed = -17,
        kErrorCameraConnectTimeout = -18,
        kErrorCameraImageReceivingNotEnabled = -19,
        kErrorPropertyNotFound = -20,
        kErrorPropertyTypeInvalid = -21,
        kErrorPropertyTypeNotFound = -22,
        kErrorPropertyWrongType = -23,
        kErrorPropertyGetFailed = -24,
        kErrorPropertySetFailed = -25,
        kErrorPropertyDescriptorNotFound = -26,
        kErrorPropertyUnknownType = -27,
        kErrorPropertyDescriptionNotFound = -28,
        kErrorPropertyNameNotFound = -29,
        kErrorPropertyGroupNotFound = -30,
        kErrorPropertyEnabledNotFound = -31,
        kErrorPropertyUserLevelNotFound = -32,
        kErrorPropertyDisplayIndexNotFound = -33,
        kErrorPropertyGetDefaultFailed = -34,
        kErrorPropertyGetRangeFailed = -35,
        kErrorPropertyGetValueListFailed = -36,
        kErrorPropertyGetReadOnlyFailed = -37,
        kErrorPropertyOutOfRange = -38,
        kErrorPropertyValueNotInList = -39,
        /// <summary>
        /// -200 and -201 sit among the property errors but outside the -20 to -39 run, so a range
        /// check over that block misses them.
        /// </summary>
        kErrorPropertyIsDisabled = -200,
        kErrorPropertyIsReadOnly = -201,
        /// <summary>
        /// From here the codes group by tens per area: notification -40s, trigger -50, image
        /// receiver -60s, live view -70, buffers -80 and connection -90s. From -100 on they step
        /// down by ten.
        /// </summary>
        kErrorNotificationAlreadyExists = -40,
        kErrorNotificationTimeOut = -41,
        kErrorNotificationInternalError = -42,
        kErrorNotificationDoesNotExist = -43,
        kErrorNotificationNotRegistered = -44,
        kErrorNotificationListenerNotRegistered = -45,
        kErrorNotificationImageBufferNotFound = -46,
        kErrorNotificationIncorrectType = -47,
        kErrorCameraTriggerFailed = -50,
        kErrorImageReceiverTimeout = -60,
        kErrorImageReceiverInternalError = -61,
        kErrorImageReceiverAborted = -62,
        kErrorLiveViewFailedToGetImage = -70,
        kErrorMissingPreAllocatedMemoryBuffer = -80,
        kErrorCameraConnectionLimitReached = -90,
        kErrorCameraConnectionAuthenticationFailure = -91,
        kErrorAnotherThreadIsAlreadyPending = -100,
        kErrorEnablingFeaturePackFailed = -101,
        kErrorFeaturePackKeyMismatch = -102,
        kErrorFileTransferUnsupportedFileId = -110,
        kErrorFeatureUnavailable = -120,
        kErrorIncompatibleSubscriptionOptions = -130
    }


    /// <summary>
    /// Indicates the kind of notification event contained in a
    /// <see cref="CameraSdk.INotificationEvent"/> object.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Undefined message type. You should never encounter this type.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// A notification that a camera property has changed. See the
        /// documentation of your camera model for a list of defined properties.
        /// </summary>
        Property = 1,

        /// <summary>
        /// A notification about an event associated with a specific camera.
        /// Often requires system interaction or may require external action.
        /// </summary>
        CameraEvent = 2,

        /// <summary>
        /// A notification from the SDK that generally has nothing to do with an
        /// individual camera.
        /// </summary>
        SdkEvent = 3,

        /// <summary>
        /// Some aspect of the connected camera's specification has changed that
        /// requires your software to re-initalize the <see cref="CameraSdk.Camera"/>
        /// object.
        /// </summary>
        SpecificationChange = 4
    };


    /// <summary>
    /// Indicates a camera manufacturer-specified event category for an SDK
    /// operation.
    /// </summary>
    public enum EventCategory
    {
        /// <summary>
        /// Invalid or undefined event category.
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Camera-related event type.
        /// </summary>
        Camera = 1,

        /// <summary>
        /// SDK-related event type.
        /// </summary>
        Sdk = 2,

        /// <summary>
        /// Property-related event type.
        /// </summary>
        Property = 3,

        /// <summary>
        /// Transfer-related event type.
        /// </summary>
        Transfer = 4,

        /// <summary>
        /// Image-related event type.
        /// </summary>
        Image = 5
    };




    /// <summary>
    /// A list of SDK messages sent as part of a
    /// <see cref="CameraSdk.INotificationEvent"/>. Specified in conjunction
    /// with an <see cref="CameraSdk.EventCategory"/>.
    /// </summary>
    public enum SdkEventId
    {
        /// <summary>
        /// No SDK event
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// New camera available.
        /// </summary>
        CameraFound = 1,

        /// <summary>
        /// Camera removed from internal list.
        /// </summary>
        CameraRemoved = 2,

        /// <summary>
        /// Camera was successfully opened and ready for access.
        /// </summary>
        CameraOpened = 3,

        /// <summary>
        /// Camera was closed and connection terminated.
        /// </summary>
        CameraClosed = 4
    };




    /// <summary>
    /// Identifies a content type packaged in an image buffer interface <see cref="CameraSdk.IImageBuffer"/>.
    /// </summary>
    public enum ImageBufferType
    {
        /// <summary>
        /// Undefined image buffer type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The image buffer contains preview data. Previews are embedded in image files during
        /// capture and can be transferred independently from the full image.
        /// </summary>
        Preview = 1,

        /// <summary>
        /// The image buffer contains tile data. Tiles are portions of the full image at its
        /// full resolution.
        /// </summary>
        Tile = 2,

        /// <summary>
        /// The image buffer contains live view data, an image produced by the camera's image pipeline
        /// from its live data stream.
        /// </summary>
        LiveView = 3,

        /// <summary>
        /// The image buffer contains just the full image IIQ data, not a preview, tile, or live view. (Use
        /// <see cref="IFullImage"/> as your media type rather than <see cref="IImageBuffer"/> for this
        /// data type as better format description is available to you.)
        /// </summary>
        IIQ = 4
    }




    /// <summary>
    /// Bitwise flags indicating the error status of an image file or parts of an image file.
    /// </summary>
    /// <remarks>
    /// These flags are typically packaged in an <see cref="IImageFileCommon"/>. That interface
    /// also has a property in makes available error status checks. Note also than numerioc values
    /// of the flags indicate their place of occurrence in the chain of evets producing the final image.
    /// </remarks>
    public enum ImageFileErrorFlags
    {
        /// <summary>
        /// No error occurred with the component image file.
        /// </summary>
        None = 0,

        /// <summary>
        /// A flag indicating some error occurred with the cimponent image file.
        /// </summary>
        Any = (1 << 0),

        /// <summary>
        /// The image file data queue is full and likely there will be missing data on the
        /// receiving end.
        /// </summary>
        QueueFull = (1 << 1),

        /// <summary>
        /// The file format is unsupported.
        /// </summary>
        UnsupportedFormat = (1 << 2),

        /// <summary>
        /// A fatal error has occurred in the image file retrieval processing. Retry or
        /// restart the SDK if further problems emerge.
        /// </summary>
        FatalError = (1 << 3),

        /// <summary>
        /// Not an error, but the status did not represent an operation that was in progress
        /// that could be incorporated into the component image file.
        /// </summary>
        Unexpectedstatus = (1 << 4),

        /// <summary>
        /// The specified image ID is invalid or is the undefined image ID.
        /// </summary>
        InvalidImageId = (1 << 5),

        /// <summary>
        /// The image file or its component are busy right now. Try again later.
        /// </summary>
        IsBusy = (1 << 6),

        /// <summary>
        /// The request for an image, preview or thumbnail failed for some reason..
        /// </summary>
        RequestFailed = (1 << 7),

        /// <summary>
        /// The buffer that should contain the desired data is invalid or too small.
        /// </summary>
        InvalidBuffer = (1 << 8),

        /// <summary>
        /// The image was skipped by the camera's queueing system.
        /// </summary>
        ImageSkipped = (1 << 9),

        /// <summary>
        /// The attempt to get an image buffer from the camera this <see cref="IImageFileCommon"/>
        /// represents timed out.
        /// </summary>
        BufferRequestTimeout = (1 << 10),

        /// <summary>
        /// The image file is corrupt and no usable data is available.
        /// </summary>
        FileIsCorrupt = (1 << 11)
    };



    /// <summary>
    /// Specifies an image file type. Often used to request a type of image data.
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// No image file format specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// Jpeg image file format.
        /// </summary>
        JPEG = 1,

        /// <summary>
        /// 24-bit RGB bitmap format extracted from the source file.
        /// </summary>
        RGB24 = 2,

        /// <summary>
        /// Auto format mode. Takes a guess... This is tricky to use because you often won't
        /// now what format you're get back, so use with caution and prefer explicit format
        /// specifications where possible. Really as a fallback only.
        /// </summary>
        Auto = 3,

        /// <summary>
        /// Native IIQ camera format.
        /// </summary>
        IIQ = 4
    }



    /// <summary>
    /// Specifies the valid values for an <see cref="ILiveView"/> pixel format specification.
    /// </summary>
    /// <remarks>
    /// Currently supporting only R8G8B8 and A8R8G8B8.
    /// </remarks>
    public enum LiveViewBitmapFormat
    {
        /// <summary>
        /// Undefined bitmap format.
        /// </summary>
        UNDEFINED = 0,

        /// <summary>
        /// Unpacked pixel array; each pixel uses 8 bits per color channel.
        /// </summary>
        RGB24 = 1,

        /// <summary>
        /// Unpacked pixel array with 8-bit alpha channel; (A8R8G8B8).
        /// </summary>
        ARGB32 = 2,

        /// <summary>
        /// Gray-scale bitmap, single channel per pixel, 8-bits per pixel.
        /// </summary>
        GRAY8 = 3
    }



    /// <summary>
    /// Specifies a type of queueing policy available in some camera models.
    /// </summary>
    /// <remarks>
    /// This is of importance if you are going to take a large number of images
    /// quickly (&lt; 100ms or so apart and want to ensure that no services time occurs
    /// while manually transfering images). Not all cameramodels support all Queueing
    /// strategies.
    /// </remarks>
    public enum QueueingStrategy
    {
        /// <summary>
        /// Try to queue everything unless it's full and may have to recycle old entries.
        /// </summary>
        Always = 0,

        /// <summary>
        /// Continuously overwrite the single entry.
        /// </summary>
        Overwite = 1,

        /// <summary>
        /// If there's an entry, don't replace it; if there isn't, make one.
        /// </summary>
        DiscardIfExists = 2
    };



    /// <summary>
    /// Specifies a camera model dependenmt property value.
    /// </summary>
    /// <remarks>
    /// The list inside a property value can be referenced by the value
    /// itself in some cases. That isn't done here. The properties, their values (which can
    /// be const char *) and their ranges are defined by the camera. This list simply enumerates
    /// the available options.
    /// </remarks>
    public enum PropertyType
    {
        /// <summary>
        /// Property type is not defined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Property is a boolean.
        /// </summary>
        Bool = 1,

        /// <summary>
        /// Property is an integer.
        /// </summary>
        Int32 = 2,

        /// <summary>
        /// Property is a unsigned integer.
        /// </summary>
        UInt32 = 3,

        /// <summary>
        /// Property is a long.
        /// </summary>
        Int64 = 4,

        /// <summary>
        /// Proeprty is an unsigned long.
        /// </summary>
        UInt64 = 5,

        /// <summary>
        /// Property is a 64-bit floating point number.
        /// </summary>
        Float64 = 6,

        /// <summary>
        /// Property is a string.
        /// </summary>
        String = 7,

        /// <summary>
        /// Property is an enumeration.
        /// </summary>
        Enum = 8,

        /// <summary>
        /// Property is a point.
        /// </summary>
        Point = 9,

        /// <summary>
        /// Property is an area.
        /// </summary>
        Area = 11,

        /// <summary>
        /// Property is a floating point area.
        /// </summary>
        AreaFloat = 12,

        /// <summary>
        /// Property is a rectangular area.
        /// </summary>
        Rect = 13,

        /// <summary>
        /// Property is RGB color.
        /// </summary>
        ColorRGBFloat = 16,

        /// <summary>
        /// Property is RGBA color.
        /// </summary>
        ColorARGBFloat = 18,

        /// <summary>
        /// Property is an integer range.
        /// </summary>
        Range = 19,

        /// <summary>
        /// Property is a floating point range.
        /// </summary>
        RangeFloat = 20,

        /// <summary>
        /// Property is a time value.
        /// </summary>
        Time = 21
    };




    /// <summary>
    /// Indicates the user access level authorized for a given property defined by the camera.
    /// </summary>
    public enum PropertyUserLevel
    {
        /// <summary>
        /// Undefined property user level.
        /// </summary>
        kPropertyUserLevelUndefined = 0,

        /// <summary>
        /// Indicates the property is a basic level property.
        /// </summary>
        kPropertyUserLevelBasic = 5,

        /// <summary>
        /// Indicates the property is an advanced level property.
        /// </summary>
        kPropertyUserLevelAdvanced = 10,

        /// <summary>
        /// Indicates the property is CameraSDK related.
        /// </summary>
        kPropertyUserLevelCameraSdk = 11,

        /// <summary>
        /// Indicates the property is not a commonly manipulated property and is
        /// related to tweaking the camera's operation (for developrs only).
        /// </summary>
        kPropertyUserLevelDeveloper = 20
    };

    /// <summary>
    /// Indicates the five-star rating value of a stored image.
    /// </summary>
    public enum StarRating
    {
        /// <summary>
        /// The image hasn't been rated.
        /// </summary>
        NotRated = 0,

        /// <summary>
        /// The image has a one-star rating value.
        /// </summary>
        OneStar = 1,

        /// <summary>
        /// The image has a two-star rating value.
        /// </summary>
        TwoStars = 2,

        /// <summary>
        /// The image has a three-star rating value.
        /// </summary>
        ThreeStars = 3,

        /// <summary>
        /// The image has a four-star rating value.
        /// </summary>
        FourStars = 4,

        /// <summary>
        /// The image has a five-star rating value.
        /// </summary>
        FiveStars = 5
    }

    /// <summary>
    /// The type of a connection link to the camera.
    /// </summary>
    public enum TetherConnection
    {
        /// <summary>
        /// Undefined connection type.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The camera is connected using USB 1.1 or 2.0.
        /// </summary>
        USB = 1,

        /// <summary>
        /// The camera is connected using USB 2.0.
        /// </summary>
        USB2 = 2,

        /// <summary>
        /// The camera is connected using USB 3.0 (when supported).
        /// </summary>
        USB3 = 3,

        /// <summary>
        /// The camera is connected using its manufacturer-defined TCPIP protocol.
        /// </summary>
        TCPIP = 4
    }




    /// <summary>
    /// Indicates the content of an individual property associated with a camera.
    /// </summary>
    public enum PropertyConstants : uint
    {
        /// <summary>
        /// Indicates an undefined (invalid) property identifier.
        /// </summary>
        Undefined = 0xFFFFFFFF,

        /// <summary>
        /// The owner of any pre-allocated string-type property must
        /// conform to this maximum string length limitation.
        /// </summary>
        StringMaxLength = 255,

    }



    /// <summary>
    /// Only two ids are named here. Any other uint still casts to this type without error, so a
    /// value of this type is not guaranteed to be one of them.
    /// </summary>
    public enum UploadFileId : uint
    {
        FirmwareUpdate = 10,
        CustomFile = 201
    }

}
