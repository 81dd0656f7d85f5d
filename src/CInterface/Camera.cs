/*
 * Declares the P/Invoke bindings into the native library named by CFunctions._BINDINGS_DLL_NAME
 * for connecting to cameras, reading and setting properties, capturing, storing and transferring
 * files. It also declares the sequential layouts these calls exchange. The int written by
 * CsC_Camera_OpenUsb or CsC_Camera_OpenIp is the cameraId that every later camera call takes.
 * CsC_CameraList and CsC_ImageList wrap a managed IList as a table of function pointers plus a
 * GCHandle pointer. Native code given one of them by ListAvailable or AllImages can then clear,
 * append to, count and index the caller's own list.
 */
using System;
using System.Runtime.InteropServices;


namespace GARTARO.CameraSdk.CInterface
{
	/// <summary>
	/// Every binding here returns an int, and the real results travel through out parameters or
	/// through [In, Out] classes, whose fields are copied to native memory before the call and back
	/// into the same object afterwards.
	/// </summary>
	internal static class Camera
	{
		//
		// Camera Connections
		//
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_OpenUsb(out int cameraId, string serialNumber, string password);

		/// <summary>
		/// String parameters in these declarations carry no MarshalAs, so they use the DllImport
		/// default ANSI character set, unlike the string fields of CsC_CameraListElement, which are
		/// marshaled as UTF-16 LPWStr.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_OpenIp(out int cameraId, string ipAddress, string password, int timeoutSecs);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_Close(int cameraId);

		/// <summary>
		/// isOpen comes back as a one-byte value rather than bool, because bool marshals by default
		/// as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_IsOpen(int cameraId, out byte isOpen);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_ConnectionType(int cameraId, out int connectionType);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_ListAvailable([In, Out] CsC_CameraList cameraList);


		//
		// Camera Properties
		//
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_AllPropertyIds(int cameraId, CsC_UIntList propertyList);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_Property(int cameraId, uint propertyId, [In, Out] CsC_PropertyValue propertyValue);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_SetProperty(int cameraId, uint propertyId, [In] CsC_PropertyValue propertyValue);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_PropertySpec(
			int cameraId,
			uint propertyId,
			[In, Out] CsC_PropertySpecification propertySpec,
			CsC_StringFactory stringFactory);


		//
		// Images 
		//
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_TriggerCapture(int cameraId);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_SetHostStorage(int cameraId, uint capacityMB);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_AllImages(int cameraId,
			[In, Out] CsC_ImageList list,
			[In, Out] CsC_StringFactory factory);

		/// <summary>
		/// The length travels separately from the array as a ulong, because a marshaled byte[]
		/// reaches native code as a bare pointer with no size attached.
		/// </summary>
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_UpdateCameraFirmware(int cameraId, Byte[] fwFileBuffer, ulong fwBufferSize);


		//
		// Transfer Data to and from Camera
		//
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_UploadFile(int cameraId, uint fileId, string filePath);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_DownloadFile(int cameraId, uint fileId, string filePath);


		//
		// FeaturePack
		//
		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_EnableFeaturePack(int cameraId, Byte[] key, uint keyLength, out uint newProperties);

		[DllImport(CFunctions._BINDINGS_DLL_NAME)]
		public static extern int CsC_Camera_SupportsFeaturePackRequests(int cameraId, out byte supportsFeaturePack);


		//
		// UNMANAGED-STRUCTURE DECLARATIONS
		//
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_CameraListElement
		{
			/// <summary>
			/// Field order and Pack = 8 fix the native layout. On 64-bit, mConnection takes offsets
			/// 0 to 3 and four bytes of padding follow. The three string pointers sit at 8, 16 and
			/// 24, mIsOpen at 32 and mConsistency at 36, for 40 bytes in all.
			/// </summary>
			public int mConnection;

			[MarshalAs(UnmanagedType.LPWStr)]
			public string mName;

			[MarshalAs(UnmanagedType.LPWStr)]
			public string mSerialNum;

			[MarshalAs(UnmanagedType.LPWStr)]
			public string mIPv4;

			public byte mIsOpen;
			public UInt32 mConsistency = 0xAABBCCDD;
		}


		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_CameraList
		{
			/// <summary>
			/// These delegate types define the exact signatures that native code calls through the
			/// pointers below, so changing a parameter or return type changes the contract on both
			/// sides.
			/// </summary>
			private delegate void ClearFunc();
			private delegate byte AddFunc(CsC_CameraListElement item);
			private delegate uint SizeFunc();
			private delegate CsC_CameraListElement GetFunc(int index);
			private delegate void DeleteFunc();

			/// <summary>
			/// Each lambda captures backingList itself, so calls arriving through these pointers
			/// act directly on the caller's list rather than on a copy.
			/// </summary>
			public CsC_CameraList(System.Collections.Generic.IList<CsC_CameraListElement> backingList, GcHandleCleaner cleaner)
			{
				// Get our backing list object to garbage collect and clean out GCHandle when the time comes
				GCHandle backingHandle = GCHandle.Alloc(backingList);
				// ToIntPtr turns the handle into an opaque pointer that native code can store, and
				// the list stays reachable for as long as the handle remains allocated.
				this.mListHandle = GCHandle.ToIntPtr(backingHandle);
				// The handle is handed to the cleaner instead of being freed here, because freeing
				// it while native code still holds mListHandle would leave that pointer dangling.
				cleaner.CleanEventually(backingHandle);

				ClearFunc cFunc = () =>
				{
					backingList.Clear();
				};
				this.Clear = Marshal.GetFunctionPointerForDelegate(cFunc);
				// GetFunctionPointerForDelegate does not keep its delegate alive. Each delegate is
				// therefore handed to the cleaner rather than left only in a local, since a
				// collected delegate would leave native code holding a dead function pointer.
				cleaner.CleanEventually(cFunc);

				AddFunc aFunc = (item) =>
				{
					backingList.Add(item);
					// Add reports 1 for every item and appends duplicates as they are.
					return 1;
				};
				this.Add = Marshal.GetFunctionPointerForDelegate(aFunc);
				cleaner.CleanEventually(aFunc);

				SizeFunc szFunc = () =>
				{
					// Count is never negative, so the cast to uint cannot wrap, and an empty list
					// yields 0.
					return (uint)backingList.Count;
				};
				this.Size = Marshal.GetFunctionPointerForDelegate(szFunc);
				cleaner.CleanEventually(szFunc);

				GetFunc gFunc = (i) =>
				{
					return backingList[i];
				};
				this.Get = Marshal.GetFunctionPointerForDelegate(gFunc);
				cleaner.CleanEventually(gFunc);

				DeleteFunc dFunc = () =>
				{
					;
				};
				this.Delete = Marshal.GetFunctionPointerForDelegate(dFunc);
				cleaner.CleanEventually(dFunc);
			}


			/// <summary>
			/// These six pointers and mConsistency must stay in this order. On 64-bit the pointers
			/// fill offsets 0 through 47 and mConsistency sits at 48, padded to 56 bytes.
			/// </summary>
			public IntPtr Clear;
			public IntPtr Add;
			public IntPtr Size;
			public IntPtr Get;
			public IntPtr Delete;
			public IntPtr mListHandle;
			public uint mConsistency = 0xAABBCCDD;
		}


		/// <summary>
		/// Mirrors CsC_CameraList field for field, with CsC_StoredImageHandle items in place of
		/// camera elements, and is the list type CsC_Camera_AllImages takes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public class CsC_ImageList
		{
			private delegate void ClearFunc();
			private delegate byte AddFunc(CsC_StoredImageHandle item);
			private delegate uint SizeFunc();
			private delegate CsC_StoredImageHandle GetFunc(int index);
			private delegate void DeleteFunc();

			public CsC_ImageList(System.Collections.Generic.IList<CsC_StoredImageHandle> backingList, GcHandleCleaner cleaner)
			{
				// Get our backing list object to garbage collect and clean out GCHandle when the time comes
				GCHandle backingHandle = GCHandle.Alloc(backingList);
				this.mListHandle = GCHandle.ToIntPtr(backingHandle);
				cleaner.CleanEventually(backingHandle);

				ClearFunc cFunc = () =>
				{
					backingList.Clear();
				};
				this.Clear = Marshal.GetFunctionPointerForDelegate(cFunc);
				cleaner.CleanEventually(cFunc);

				AddFunc aFunc = (item) =>
				{
					backingList.Add(item);
					return 1;
				};
				this.Add = Marshal.GetFunctionPointerForDelegate(aFunc);
				cleaner.CleanEventually(aFunc);

				SizeFunc szFunc = () =>
				{
					return (uint)backingList.Count;
				};
				this.Size = Marshal.GetFunctionPointerForDelegate(szFunc);
				cleaner.CleanEventually(szFunc);

				GetFunc gFunc = (i) =>
				{
					return backingList[i];
				};
				this.Get = Marshal.GetFunctionPointerForDelegate(gFunc);
				cleaner.CleanEventually(gFunc);

				DeleteFunc dFunc = () =>
				{
					;
				};
				this.Delete = Marshal.GetFunctionPointerForDelegate(dFunc);
				cleaner.CleanEventually(dFunc);
			}


			public IntPtr Clear;
			public IntPtr Add;
			public IntPtr Size;
			public IntPtr Get;
			public IntPtr Delete;
			public IntPtr mListHandle;
			public uint mConsistency = 0xAABBCCDD;
		}
	}
}
