using GARTARO.CameraSdk.CInterface;
using System;
using System.Text;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Common base class for available event types that that this SDK supports. A few common functionalities are exposed
    /// here, such as getting the numerical Id, getting the name, and subscribing.
    /// </summary>
    public class BaseEventType : IEquatable<BaseEventType>
    {
        /// <summary>
        /// Native handle for the event type. Only the internal constructor sets it; the protected
        /// one leaves IntPtr.Zero.
        /// </summary>
        internal readonly IntPtr mHandle;

        /// <summary>
        /// ID of the event
        /// </summary>
        public UInt32 Id
        {
            // Each read is a native call with no caching, so a failing handle throws SdkException
            // here rather than at construction.
            get
            {
                UInt32 result;
                SdkException.ThrowOnNonSuccess(Notifications.CsC_BaseEventType_GetId(mHandle, out result));
                return result;
            }
        }
        /// <summary>
        /// The name of the event
        /// </summary>
        public string Name
        {
            get
            {
                // A fresh buffer is filled by the native call and read before gca is disposed.
                using (GcHandleCleaner gca = new GcHandleCleaner("string BaseEventType name"))
                {
                    CsC_String name = new CsC_String(new StringBuilder(), gca);
                    SdkException.ThrowOnNonSuccess(Notifications.CsC_BaseEventType_GetName(mHandle, name));
                    return name.Cs_GetString();
                }
            }
        }
        /// <summary>
        /// The category of the event - used to separate notifications into sensible categories, for different
        /// operations etc.
        /// </summary>
        public EventCategory Category
        {
            get
            {
                UInt32 result;
                SdkException.ThrowOnNonSuccess(Notifications.CsC_BaseEventType_GetCategory(mHandle, out result));
                // Cast without checking that EventCategory defines the value.
                return (EventCategory)result;
            }

        }

        /// <summary>
        /// Two nulls are equal and a single null is not. Otherwise only Id is compared, regardless
        /// of runtime type, so an EventType and an SdkEventType with the same Id compare equal
        /// here.
        /// </summary>
        public static bool operator ==(BaseEventType a, BaseEventType b)
        {
            if (a is null && b is null)
            {
                return true;
            }
            if (a is null || b is null)
            {
                return false;
            }
            return (a.Id == b.Id);
        }

        public static bool operator !=(BaseEventType a, BaseEventType b)
        {
            return !(a == b);
        }

        /// <returns>String representation of the event type, typically the event name.</returns> 
        public override string ToString()
        {
            // Reads Name through the native layer, so ToString can throw SdkException.
            return Name;
        }

        public bool Equals(BaseEventType other)
        {
            return Id == other.Id;
        }

        /// <summary>
        /// Unlike ==, this requires both objects to have the same runtime type before comparing Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null || obj.GetType() != GetType())
            {
                return false;
            }
            return Equals(obj as BaseEventType);
        }

        public override int GetHashCode()
        {
            // Agrees with Equals because both depend only on Id. The UInt32 is reinterpreted as
            // int; in an unchecked context an Id of 4294967295 hashes to -1.
            return (int)Id;
        }
        /// <summary>
        /// Leaves mHandle as IntPtr.Zero.
        /// </summary>
        protected BaseEventType()
        {
        }
        internal BaseEventType(IntPtr handle)
        {
            mHandle = handle;
        }
    }

    /// <summary> Event type and utilities for the general camera eventer stream. </summary>
    public class EventType : BaseEventType
    {
        /// <summary>
        /// Every static accessor below makes a native call and wraps a new instance. Two reads of
        /// the same accessor are different objects, so compare them with == or Equals, not by
        /// reference.
        /// </summary>
        private EventType(IntPtr handle) : base(handle) { }
        /// <summary>Should not be a valid event but is present to satisfy our parity
        /// with the Objective-C code</summary>
        public static EventType Invalid { get { return new EventType(Notifications.CsC_EventType_Invalid()); } }
        /// <summary> Should not be a valid event but is present to satisfy our parity </summary>
        public static EventType ImageTransferBegin { get { return new EventType(Notifications.CsC_EventType_ImageTransferBegin()); } }
        /// <summary> Should not be a valid event but is present to satisfy our parity </summary>
        public static EventType ImageTransferProgress { get { return new EventType(Notifications.CsC_EventType_ImageTransferProgress()); } }

        public static EventType CameraImageReady { get { return new EventType(Notifications.CsC_EventType_CameraImageReady()); } }
        /// <summary> Fired when the backing USB or IP connection for the camera closes or
        /// otherwise fails. </summary>
        public static EventType CameraDisconnected { get { return new EventType(Notifications.CsC_EventType_CameraDisconnected()); } }
        public static EventType CameraLiveViewStarted { get { return new EventType(Notifications.CsC_EventType_CameraLiveViewStarted()); } }
        /// <summary> Fired when live view is closing with the reason </summary>
        public static EventType CameraLiveViewStopped { get { return new EventType(Notifications.CsC_EventType_CameraLiveViewStopped()); } }
        /// <summary> A new image for live view is ready. Please call IStoredImageHandle.LoadAndWriteTiled()
        /// or IStoredImageHandle.LoadAndWriteImage()
        /// to retrieve the contents as an 8-bit per channel byte array to preview / display.
        /// </summary>
        public static EventType CameraNewLiveViewImage { get { return new EventType(Notifications.CsC_EventType_CameraNewLiveViewImage()); } }
        /// <summary> A property has been added to the camera's parameter list.  A UI should respond
        /// to this by adding a new editing element for the property. This event is also sent once
        /// for each property found when the camera is first discovered and/or registered.
        /// </summary>
        public static EventType CameraPropertyAdded { get { return new EventType(Notifications.CsC_EventType_CameraPropertyAdded()); } }
        /// <summary> A property has removed from the camera's parameter list.  A UI should respond
        /// to this by removing the existing editing element for the property.
        /// </summary>
        public static EventType CameraPropertyRemoved { get { return new EventType(Notifications.CsC_EventType_CameraPropertyRemoved()); } }
        /// <summary> A new image has been added to the host-side cache of previously-acquired
        /// images.
        /// </summary>
        public static EventType CameraImageAdded { get { return new EventType(Notifications.CsC_EventType_CameraImageAdded()); } }
        /// <summary> An image has been removed from the host-side cache of previously
        /// acquired images.
        /// </summary>
        public static EventType CameraImageRemoved { get { return new EventType(Notifications.CsC_EventType_CameraImageRemoved()); } }
        /// <summary> An image has been edited on the camera somehow, and is thus different. This is not
        /// yet used.
        /// </summary>
        public static EventType CameraImageEdited { get { return new EventType(Notifications.CsC_EventType_CameraImageEdited()); } }
        /// <summary> All the images need to be enumerated again - nothing is guaranteed about the
        /// state of previously seen images. Send when reconnecting to a camera that already may
        /// have images.
        /// </summary>
        public static EventType CameraImageNewList { get { return new EventType(Notifications.CsC_EventType_CameraImageNewList()); } }

        /// <summary> NO LONGER USED.
        /// </summary>
        public static EventType CameraPreviewReady { get { return new EventType(Notifications.CsC_EventType_CameraPreviewReady()); } }

        /// <summary> NO LONGER USED.
        /// </summary>
        public static EventType CameraTileReady { get { return new EventType(Notifications.CsC_EventType_CameraTileReady()); } }
        /// <summary> NO LONGER USED. </summary>
        public static EventType CameraImageBasicImageInfo { get { return new EventType(Notifications.CsC_EventType_CameraImageBasicImageInfo()); } }


        /// <summary> Firmware upload has started. An application is not required to
        /// subscribe to this event.
        /// </summary>
        public static EventType FirmwareTransferBegin { get { return new EventType(Notifications.CsC_EventType_FirmwareTransferBegin()); } }
        /// <summary> Firmware upload is currently in progress </summary>
        public static EventType FirmwareTransferProgress { get { return new EventType(Notifications.CsC_EventType_FirmwareTransferProgress()); } }
        /// <summary> Firmware upload has completed </summary>
        public static EventType FirmwareTransferDone { get { return new EventType(Notifications.CsC_EventType_FirmwareTransferDone()); } }
        /// <summary> Firmware upload ended in an error. </summary>
        public static EventType FirmwareTransferError { get { return new EventType(Notifications.CsC_EventType_FirmwareTransferError()); } }

        /// <summary> File upload/download has started. </summary>
        public static EventType FileTransferBegin { get { return new EventType(Notifications.CsC_EventType_FileTransferBegin()); } }
        /// <summary> File upload/download is currently in progress </summary>
        public static EventType FileTransferProgress { get { return new EventType(Notifications.CsC_EventType_FileTransferProgress()); } }
        /// <summary> File upload/download has completed </summary>
        public static EventType FileTransferDone { get { return new EventType(Notifications.CsC_EventType_FileTransferDone()); } }
        /// <summary> File upload/download ended in an error. </summary>
        public static EventType FileTransferError { get { return new EventType(Notifications.CsC_EventType_FileTransferError()); } }
    }
    /// <summary>
    /// Event type and utilities for the camera's property-change stream.
    /// </summary>
    public class PropertyEventType : BaseEventType
    {
        /// <summary>
        /// Accessors return a new instance on each read, as in EventType; compare with == or
        /// Equals.
        /// </summary>
        private PropertyEventType(IntPtr handle) : base(handle) { }
        /// <summary> A camera property has just changed. Listeners for this event should
        /// not block for an extended period; sub-to-very-long-running action may cause
        /// other problems.
        /// </summary>
        public static PropertyEventType PropertyValueChange { get { return new PropertyEventType(Notifications.CsC_PropertyEventType_PropertyValueChange()); } }
        /// <summary> A camera property value may have changed although this is not detected.
        /// This can be a sign that the list of allowable values for a property has changed.
        /// </summary>    
        public static PropertyEventType PropertySpecificationChange { get { return new PropertyEventType(Notifications.CsC_PropertyEventType_PropertySpecificationChange()); } }
    }
    /// <summary>
    /// Event type and utilities for the host SDK / camera connection tracking stream.
    /// </summary>
    public class SdkEventType : BaseEventType
    {
        /// <summary>
        /// Accessors return a new instance on each read, as in EventType; compare with == or
        /// Equals.
        /// </summary>
        private SdkEventType(IntPtr handle) : base(handle) { }
        /// <summary> The SDK internal loop is running. Subscribers to this event will be notified
        /// on every loop. Subscribing to this event will enable communication between threads
        /// in Obj-C for example sending data across threads.
        /// </summary>
        public static SdkEventType SdkWakeUp { get { return new SdkEventType(Notifications.CsC_EventType_SdkWakeUp()); } }
        /// <summary> Event sent when a camera has been detected (e.g., attached via USB or IP).
        /// </summary>
        public static SdkEventType CameraFound { get { return new SdkEventType(Notifications.CsC_EventType_SdkCameraFound()); } }
        /// <summary> Event sent when a camera becomes unavailable (e.g., unplugged from USB, or
        /// IP connectivity is lost).
        /// </summary>
        public static SdkEventType CameraRemoved { get { return new SdkEventType(Notifications.CsC_EventType_SdkCameraRemoved()); } }
        /// <summary> Event sent after a request to Open the indicated camera (via CsC_Camera_Open())
        /// was completed.
        /// </summary>
        public static SdkEventType CameraOpened { get { return new SdkEventType(Notifications.CsC_EventType_SdkCameraOpened()); } }
        /// <summary> Event sent after a request to Close the indicated camera (via CsC_Camera_Close())
        /// was completed.
        /// </summary>
        public static SdkEventType CameraClosed { get { return new SdkEventType(Notifications.CsC_EventType_SdkCameraClosed()); } }
    }
}
