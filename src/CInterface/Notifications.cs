/*
 * Declares the P/Invoke bindings for the native notification system along with the layouts those
 * calls fill. CsC_Listener_Create writes a listener id, which the enable, disable, wait, wake-up
 * and destroy calls take. CsC_Listener_WaitForNotification fills a CsC_NotificationEventHandle.
 * That handle's int mHandleId is what the CsC_NotificationEvent_ accessors and
 * CsC_Listener_FreeNotificationEvent take. The CsC_EventType_ and CsC_PropertyEventType_ functions
 * return IntPtr values, the same type that the eventType parameters and the CsC_BaseEventType_
 * getters accept.
 */
using System;
using System.Runtime.InteropServices;

namespace GARTARO.CameraSdk.CInterface
{
	internal static class Notifications
	{
		/// <summary>
		/// The id arrives through an out uint, and no other function here produces one, so every
		/// listener call needs a value obtained from this call.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_Create(out uint listenerId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_Destroy(uint listenerId);


		/// <summary>
		/// The three Enable and three Disable variants differ only in whether they also take a
		/// cameraId, or a cameraId plus a propertyId. eventType receives an IntPtr from one of the
		/// CsC_EventType_ functions.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_EnableNotification(uint listenerId, IntPtr eventType);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_EnableCameraNotification(uint listenerId, int cameraId, IntPtr eventType);

		/// <summary>
		/// isSpecificationChange is a byte rather than bool, so it marshals as one byte instead of
		/// a 4-byte BOOL. The matching disable call takes the same flag.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_EnablePropertyNotification(uint listenerId, int cameraId, uint propertyId, byte isSpecificationChange);


		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_DisableNotification(uint listenerId, IntPtr eventType);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_DisableCameraNotification(uint listenerId, int cameraId, IntPtr eventType);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_DisablePropertyNotification(uint listenerId, int cameraId, uint propertyId, byte isSpecificationChange);


		/// <summary>
		/// enable is likewise passed as a single byte, not as a marshaled bool.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_EnableCatchAllNotifications(uint listenerId, byte enable);


		/// <summary>
		/// notificationEvent is [In, Out], so its current fields, including mConsistency, are
		/// copied to native memory and the values written there come back into the same object.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_WaitForNotification(uint listenerId, [In, Out] CsC_NotificationEventHandle notificationEvent, uint timeoutMs, CsC_StringFactory factory);

		/// <summary>
		/// This takes the int mHandleId from CsC_NotificationEventHandle, not the uint listener id.
		/// The two ids differ in type, so passing one where the other belongs needs an explicit
		/// cast.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_FreeNotificationEvent(int handleId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Listener_WakeUpWaitingThread(uint listenerId);



		/// <summary>
		/// Each accessor reads one kind of payload from the event named by handleId into a
		/// caller-supplied [In, Out] class.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_BasicImageInfo(int handleId, [In, Out] CsC_ImageFileBasicInfo info);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_Preview(int handleId, [In, Out] CsC_PreviewBuffer preview);

		/// <summary>
		/// The Release functions take a uint dataId instead of the event's int handleId, so a
		/// payload is released by its own id, apart from the event handle.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ReleasePreview(uint dataId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_Tile(int handleId, [In, Out] CsC_TileBuffer tile);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ReleaseTile(uint dataId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_LiveView(int handleId, [In, Out] CsC_LiveViewBuffer tile);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ReleaseLiveView(uint dataId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_FullImage(int handleId, [In, Out] CsC_FullImageBuffer tile);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ReleaseFullImage(uint dataId);


		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_StoredImageHandle(int handleId, [In, Out] CsC_StoredImageHandle item);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ImageFilename(int handleId, [In, Out] CsC_String filename);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_GetCameraInfo(int handleId, [In, Out] CsC_CameraInfo camInfo);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_NotificationEvent_ToString(int handleId, [In, Out] CsC_String desc);

		/// <summary>
		/// handle is an IntPtr of the kind returned by the CsC_EventType_ functions or held in
		/// CsC_NotificationEventHandle.mEventHandle. The id and category come back through out
		/// parameters.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_BaseEventType_GetId(System.IntPtr handle, out uint id);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_BaseEventType_GetName(System.IntPtr handle, [In, Out] CsC_String name);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_BaseEventType_GetCategory(System.IntPtr handle, out uint category);

		/// <summary>
		/// Each of these returns an IntPtr directly instead of an int, so none of them reports a
		/// status value.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_Invalid();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_ImageTransferBegin();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_ImageTransferProgress();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageReady();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraDisconnected();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraLiveViewStarted();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraLiveViewStopped();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraNewLiveViewImage();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraPropertyAdded();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraPropertyRemoved();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageAdded();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageRemoved();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageEdited();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageNewList();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraPreviewReady();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraTileReady();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_CameraImageBasicImageInfo();


		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FirmwareTransferBegin();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FirmwareTransferProgress();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FirmwareTransferDone();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FirmwareTransferError();


		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FileTransferBegin();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FileTransferProgress();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FileTransferDone();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_FileTransferError();


		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_SdkWakeUp();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_SdkCameraFound();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_SdkCameraRemoved();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_SdkCameraOpened();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_EventType_SdkCameraClosed();

		/// <summary>
		/// Property event types come from their own two functions, yet they share the IntPtr type
		/// with the event types above.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_PropertyEventType_PropertyValueChange();

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern IntPtr CsC_PropertyEventType_PropertySpecificationChange();



		/// <summary>
		/// mIsValid comes first, so mConnection starts at offset 4 after three bytes of padding.
		/// Where the CsC_String fields fall depends on that type's own layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_CameraInfo
		{
			public byte mIsValid;
			public int mConnection;
			public CsC_String mName;
			public CsC_String mSerial;
			public CsC_String mIpV4;
			public UInt32 mConsistency = 0xAABBCCDD;
		}

		/// <summary>
		/// With Pack = 8 on 64-bit, the first three fields fill offsets 0 to 11, and four bytes of
		/// padding put mEventHandle at 16. mImageId and mTransferProgress follow at 24 and 28, and
		/// the seven flag bytes take 32 to 38. mQueueMode aligns to 40 and mConsistency sits at 44,
		/// for 48 bytes in all. On 32-bit, mEventHandle falls at 12 and the total is 40.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_NotificationEventHandle
		{
			public int mHandleId;
			public int mCameraId;
			public UInt32 mPropertyId;
			public IntPtr mEventHandle;
			public UInt32 mImageId;
			public int mTransferProgress;
			/// <summary>
			/// Each flag is a byte, so each takes exactly one byte in the layout and no bool
			/// marshaling applies.
			/// </summary>
			public byte mHasImageFilename;
			public byte mHasCamId;
			public byte mIsCameraEvent;
			public byte mIsSdkEvent;
			public byte mIsPropertyEvent;
			public byte mIsTransferEvent;
			public byte mIsImageEvent;
			public UInt32 mQueueMode;
			public UInt32 mConsistency = 0xAABBCCDD;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_ImageFileBasicInfo
		{
			/// <summary>
			/// dataId has the same uint type as the dataId parameter of the
			/// CsC_NotificationEvent_Release functions.
			/// </summary>
			public UInt32 dataId;

			public float mAperture;
			public float mShutter;
			public float mFocusPointX;
			public float mFocusPointY;
			public float mFocalLength;

			public Int32 mWhiteBalance;
			public Int32 mCompression;
			public Int32 mOrientation;
			public Int32 mImageWidth;
			public Int32 mImageHeight;

			public UInt32 mIso;
			public UInt32 mRating;
			public UInt32 mTimeStamp;
			public UInt32 mImageSize;

			public CsC_String mName;
			public UInt32 mConsistency = 0xAABBCCDD;
		}


		/// <summary>
		/// On 64-bit the seven 4-byte fields end at 28, so mData is padded to 32 and mDataSize sits
		/// at 40. mFileType, mBufferType and mConsistency follow at 48, 52 and 56, and the size
		/// rounds up to 64.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_ImageBuffer
		{
			public UInt32 mDstWidth;
			public UInt32 mDstHeight;
			public UInt32 mSrcOffsetX;
			public UInt32 mSrcOffsetY;
			public UInt32 mSrcWidth;
			public UInt32 mSrcHeight;
			public float mScaleFactor;

			/// <summary>
			/// mData is a raw address, not a managed array, so copying its bytes needs Marshal.Copy
			/// or unsafe code. Because Marshal.Copy takes an int length, a mDataSize above
			/// int.MaxValue cannot be copied in one call.
			/// </summary>
			public IntPtr mData;
			public UInt64 mDataSize;

			public UInt32 mFileType;

			public UInt32 mBufferType;
			public UInt32 mConsistency = 0xAABBCCDD;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_CameraCapabilities
		{
			/// <summary>
			/// Four 4-byte fields with no padding, 16 bytes in total.
			/// </summary>
			public UInt32 MaxNoPixelsPreview;
			public UInt32 MaxNoPixelsTile;
			public UInt32 SubscriptionsAvailable;
			public UInt32 mConsistency = 0xAABBCCDD;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_CameraSubscriptions
		{
			/// <summary>
			/// Three 4-byte fields with no padding, 12 bytes in total.
			/// </summary>
			public UInt32 flags;
			public UInt32 options;
			public UInt32 mConsistency = 0xAABBCCDD;
		}
	}
}
