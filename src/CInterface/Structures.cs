/*
 * Declares the classes handed to the native C interface, each laid out sequentially with 8-byte
 * packing, so field order defines the native layout. Several carry function pointers made from
 * managed delegates, which native code calls back to write into managed objects such as a
 * StringBuilder or a list; for strings and property value lists that object is also reachable
 * through a GCHandle stored as an IntPtr. Every such delegate and handle is registered with the
 * GcHandleCleaner passed in, so the pointers work only until that cleaner is disposed, and callers
 * build the structures, call native code and read the results within one using block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using static GARTARO.CameraSdk.CInterface.Notifications;


namespace GARTARO.CameraSdk.CInterface
{
	//
	// UNMANAGED-STRUCTURE DECLARATIONS shared by the C interface functions
	//

	/// <summary>
	/// A string that native code sets through <see cref="Set"/> and reads through <see cref="Get"/>;
	/// the text lives in a managed StringBuilder reached through <see cref="mStringHandle"/>.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_String
	{
		/// <summary>
		/// Native code passes a wide (UTF-16) string; LPWStr marshalling turns it into a managed
		/// string before the lambda runs.
		/// </summary>
		private delegate void SetFunc([MarshalAs(UnmanagedType.LPWStr)] string value);
		/// <summary>
		/// The returned managed string is marshalled back to native code as a wide string.
		/// </summary>
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private delegate string GetFunc();

		/// <summary>
		/// Leaves Set, Get and mStringHandle at zero, so Cs_GetString returns null for an instance
		/// made this way.
		/// </summary>
		public CsC_String()
		{
		}

		public CsC_String(StringBuilder backingString, GcHandleCleaner cleaner)
		{
			// A normal, unpinned handle keeps the StringBuilder reachable while native code holds
			// only the IntPtr; Cs_GetString turns mStringHandle back into it.
			GCHandle backingHandle = GCHandle.Alloc(backingString);
			this.mStringHandle = GCHandle.ToIntPtr(backingHandle);
			cleaner.CleanEventually(backingHandle);

			SetFunc sFunc = (value) =>
			{
				// Clearing first makes each call replace the text: setting "abc" and then "de"
				// leaves "de", not "abcde".
				backingString.Clear();
				backingString.Append(value);
			};
			// The function pointer stays callable only while the delegate is alive, so the
			// delegate goes to the cleaner, which holds it until disposal.
			this.Set = Marshal.GetFunctionPointerForDelegate(sFunc);
			cleaner.CleanEventually(sFunc);

			GetFunc gFunc = () =>
			{
				return backingString.ToString();
			};
			this.Get = Marshal.GetFunctionPointerForDelegate(gFunc);
			cleaner.CleanEventually(gFunc);
		}

		/// <returns>The text of this string, or null when it has no backing text.</returns>
		public string Cs_GetString()
		{
			if (mStringHandle == IntPtr.Zero)
			{
				return null;
			}
			// Must run before the constructor's cleaner is disposed, because Dispose frees this
			// handle; the target is the StringBuilder, so this returns whatever text the last Set
			// call left.
			return GCHandle.FromIntPtr(mStringHandle).Target.ToString();
		}

		/// <summary>
		/// The order of the public fields sets the layout native code sees; the private delegate
		/// types and methods add nothing to it, so reordering or inserting a field changes that
		/// layout.
		/// </summary>
		public IntPtr Set;
		public IntPtr Get;
		public IntPtr mStringHandle;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	/// <summary>
	/// Lets native code make new <see cref="CsC_String"/>s in structures it fills or hands back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_StringFactory
	{
		/// <summary>
		/// Native code passes the address of memory for one CsC_String structure, which the
		/// callback fills.
		/// </summary>
		private delegate void CreateFunc(IntPtr newString);

		public CsC_StringFactory(GcHandleCleaner cleaner)
		{
			CreateFunc cFunc = (newString) =>
			{
				// Writes a new empty string with its own StringBuilder and callbacks into that
				// memory; fDeleteOld is false, so nothing already there is freed first, and the
				// new handle and delegates go to the factory's cleaner and live as long as it
				// does.
				Marshal.StructureToPtr(new CsC_String(new StringBuilder(), cleaner), newString, false);
			};
			this.Create = Marshal.GetFunctionPointerForDelegate(cFunc);
			cleaner.CleanEventually(cFunc);
		}

		public IntPtr Create;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	/// <summary>
	/// Lets native code rewrite a managed uint list through two callbacks: Clear empties
	/// backingList and each Add appends one item and reports 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_UIntList
	{
		private delegate void ClearFunc();
		private delegate byte AddFunc(uint item);

		public CsC_UIntList(IList<uint> backingList, GcHandleCleaner cleaner)
		{
			ClearFunc cFunc = () =>
			{
				backingList.Clear();
			};
			this.Clear = Marshal.GetFunctionPointerForDelegate(cFunc);
			cleaner.CleanEventually(cFunc);

			// Native code calling Clear and then Add for 3 and 5 leaves backingList holding 3, 5;
			// without Clear, items are appended to what was there.
			AddFunc aFunc = (item) =>
			{
				backingList.Add(item);
				return 1;
			};
			this.Add = Marshal.GetFunctionPointerForDelegate(aFunc);
			cleaner.CleanEventually(aFunc);
		}

		public IntPtr Clear;
		public IntPtr Add;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValuePoint
	{
		public int x;
		public int y;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueArea
	{
		public uint width;
		public uint height;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueAreaFloat
	{
		public float width;
		public float height;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueRect
	{
		public CsC_ValuePoint pos = new CsC_ValuePoint();
		public CsC_ValueArea size = new CsC_ValueArea();
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueColorFloat
	{
		public float alpha;
		public float red;
		public float green;
		public float blue;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueRange
	{
		public int min;
		public int max;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_ValueRangeFloat
	{
		public float min;
		public float max;
	}


	/// <summary>
	/// A property value of any <see cref="PropertyType"/>; <see cref="mType"/> tells which field holds it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_PropertyValue
	{
		public int mType;
		public long mInt;
		public double mDouble;
		/// <summary>
		/// mString and mPresentationString start null, unlike the value fields below, which are
		/// created here.
		/// </summary>
		public CsC_String mString;
		public CsC_String mPresentationString;
		public CsC_ValuePoint mPoint = new CsC_ValuePoint();
		public CsC_ValueArea mArea = new CsC_ValueArea();
		public CsC_ValueAreaFloat mAreaFloat = new CsC_ValueAreaFloat();
		public CsC_ValueRect mRect = new CsC_ValueRect();
		public CsC_ValueColorFloat mColor = new CsC_ValueColorFloat();
		public CsC_ValueRange mRange = new CsC_ValueRange();
		public CsC_ValueRangeFloat mRangeFloat = new CsC_ValueRangeFloat();
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_PropertyRange
	{
		public byte mHas;
		public CsC_PropertyValue mMin;
		public CsC_PropertyValue mMax;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	/// <summary>
	/// The specification of a property; native code adds the items of its value list through <see cref="AddValue"/>.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_PropertySpecification
	{
		/// <summary>
		/// Native code passes one marshalled property value per call; each call appends it, so the
		/// list keeps call order and duplicates.
		/// </summary>
		private delegate byte AddValueFunc(CsC_PropertyValue item);

		public CsC_PropertySpecification(GcHandleCleaner cleaner)
		{
			List<CsC_PropertyValue> valueList = new List<CsC_PropertyValue>();
			// The handle lets Cs_GetValueList find the same list the AddValue callback fills; the
			// cleaner frees it on disposal.
			GCHandle backingHandle = GCHandle.Alloc(valueList);
			this.mValueListHandle = GCHandle.ToIntPtr(backingHandle);
			cleaner.CleanEventually(backingHandle);

			AddValueFunc aFunc = (item) =>
			{
				valueList.Add(item);
				return 1;
			};
			this.AddValue = Marshal.GetFunctionPointerForDelegate(aFunc);
			cleaner.CleanEventually(aFunc);
		}

		/// <returns>The value list native code filled.</returns>
		public List<CsC_PropertyValue> Cs_GetValueList()
		{
			// Valid only before the cleaner is disposed; if native code never called AddValue the
			// list is empty.
			return (List<CsC_PropertyValue>)GCHandle.FromIntPtr(mValueListHandle).Target;
		}

		public uint mPropertyId;
		public CsC_PropertyValue mValue;
		public CsC_String mName;
		public CsC_String mGroup;
		public byte mReadOnly;
		public byte mEnabled;
		public int mUserLevel;
		public byte mSelectOnly;
		public byte mDisplayAsHex;
		public byte mRefreshRequired;
		public CsC_String mUnitString;
		public CsC_String mDescription;
		public int mDisplayIndex;
		public CsC_PropertyValue mDefault;
		public CsC_PropertyRange mRange;
		public IntPtr AddValue;
		public IntPtr mValueListHandle;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_StoredImageHandle
	{
		/// <summary>
		/// Leaves mFilename null; the other constructor prepares a filename string that native code
		/// can set.
		/// </summary>
		public CsC_StoredImageHandle()
		{
		}

		public CsC_StoredImageHandle(GcHandleCleaner cleaner)
		{
			mFilename = new CsC_String(new StringBuilder(), cleaner);
		}

		public int mHandleId;
		public int mCameraId;
		public UInt32 mImageId;
		public UInt32 mDate;
		public int mDevice;
		public CsC_String mFilename;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	/// <summary>
	/// Names one subscription of a camera; filled by the CsC_SubscriptionManager_* functions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_Subscription
	{
		public int mCameraId;
		public int mKind;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_PreviewBuffer
	{
		/// <summary>
		/// mBuffer is not created here; the Preview getter of NotificationEvent reads it after the
		/// native call has filled the structure.
		/// </summary>
		public UInt32 mDataId;
		public UInt32 mImageId;
		public UInt32 mErrorFlags;
		public CsC_ImageBuffer mBuffer;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_TileBuffer
	{
		public UInt32 mDataId;
		public UInt32 mImageId;
		public UInt32 mErrorFlags;
		public CsC_ImageBuffer mBuffer;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_LiveViewBuffer
	{
		public UInt32 mDataId;
		public CsC_ImageBuffer mBuffer;
		public UInt32 mCompressionQuality;
		public byte mIsCompressed;
		/// <summary>
		/// The crop and size fields are not created here either; the LiveView constructor converts
		/// them after native code has filled the structure.
		/// </summary>
		public CsC_ValueRect mSourceCrop;
		public CsC_ValueRect mRequestedCrop;
		public CsC_ValueArea mSourceFullImageSize;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_FullImageBuffer
	{
		/// <summary>
		/// Prepares mFileName so native code can set the file name; the FullImage constructor reads
		/// it while the cleaner is still alive.
		/// </summary>
		public CsC_FullImageBuffer(GcHandleCleaner cleaner)
		{
			mFileName = new CsC_String(new StringBuilder(), cleaner);
		}

		public UInt32 mDataId;
		public CsC_ImageBuffer mBuffer;
		public CsC_String mFileName;
		public UInt32 mTransferTimeTotalMs;
		public UInt32 mTransferTimePayloadMs;
		public UInt32 mConsistency = 0xAABBCCDD;
	}


	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal class CsC_Version
	{
		public int mMajor;
		public int mMinor;
		public int mPatch;
		public int mBuild;
		public UInt32 mConsistency = 0xAABBCCDD;
	}
}
