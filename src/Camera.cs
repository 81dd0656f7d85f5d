using GARTARO.CameraSdk.CInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Represents connection to a camera.
    /// </summary>
    public class Camera : IDisposable
    {
        /// <summary>
        /// Registry of open cameras, keyed by native camera id. Every access locks the dictionary
        /// itself, so it may be reached from any thread.
        /// </summary>
        private static Dictionary<int, Camera> activeCameras = new Dictionary<int, Camera>();

        /// <summary>
        /// If the id is already present, the existing entry is kept and cam is not stored.
        /// </summary>
        private static void AddAsActive(Camera cam)
        {
            lock (activeCameras)
            {
                if (!activeCameras.ContainsKey(cam.mCameraId))
                {
                    activeCameras.Add(cam.mCameraId, cam);
                }
            }
        }

        /// <summary>
        /// Returns null when no Camera with this id is registered, for example after Close.
        /// </summary>
        internal static Camera ActiveCamera(int camId)
        {
            lock (activeCameras)
            {
                return activeCameras.ContainsKey(camId) ? activeCameras[camId] : null;
            }
        }
        /// <summary>
        /// Does nothing when the id is absent, so Close followed by Dispose does not fail here.
        /// </summary>
        private static void RemoveActive(Camera cam)
        {
            lock (activeCameras)
            {
                if (activeCameras.ContainsKey(cam.mCameraId))
                {
                    activeCameras.Remove(cam.mCameraId);
                }
            }
        }

        /// <summary>
        /// Id handed out by the native open call; every native call on this object passes it.
        /// </summary>
        internal Int32 mCameraId;

        /// <summary>
        /// Guards the disposed flag so that concurrent Dispose calls attempt Close only once.
        /// </summary>
        private object disposeMutex = new object();
        private bool disposed = false;

        /// <summary>
        /// Guards lazy creation of _subscriptionManager in Subscriptions.
        /// </summary>
        private object _subscriptionMutex = new object();
        SubscriptionManager _subscriptionManager;

        /// <summary>
        /// Instances come only from OpenUsbCamera and OpenIpCamera, and each one registers itself
        /// in activeCameras here.
        /// </summary>
        private Camera(int cameraId)
        {
            mCameraId = cameraId;
            AddAsActive(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called, and still closes the native camera.
        /// </summary>
        ~Camera()
        {
            Dispose(false);
        }

        /// <summary>
        /// Zero means success. Any other code is cast to ErrorCode and thrown, even a value the
        /// enum does not define.
        /// </summary>
        internal static void ThrowOnNonSuccess(Int32 errorCode)
        {
            if (errorCode != 0)
            {
                throw new SdkException((ErrorCode)errorCode);
            }
        }

        /// <summary>
        /// Closes camera connection.
        /// </summary>
        public void Close()
        {
            // The registry entry is dropped before the native close, so it is gone even if the
            // close below throws.
            RemoveActive(this);
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_Close(mCameraId));
        }

        /// <returns>Whether camera is currently open.</returns>
        public Boolean IsOpen()
        {
            Byte open = 0;
            // Any byte other than kTrue counts as closed.
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_IsOpen(mCameraId, out open));
            return open == CFunctions.kTrue;
        }

        /// <returns>What kind of connection with the current camera is.</returns>
        /// <exception cref="NotSupportedException">When the connection is an unknown type.</exception>
        public TetherConnection ConnectionType()
        {
            int result = -1;
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_ConnectionType(mCameraId, out result));
            // A value the enum does not define throws here even though the native call succeeded.
            // AvailableCameras maps the same case to Undefined instead.
            if (!Enum.IsDefined(typeof(TetherConnection), result))
            {
                throw new NotSupportedException(string.Format("Invalid connection-type return from camera-sdk: {0}", result));
            }
            return (TetherConnection)result;
        }

        /// <returns>Camera details for cameras currently attached and detected.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_ListAvailable</exception>
        public static IEnumerable<CameraDescriptor> AvailableCameras()
        {
            List<CInterface.Camera.CsC_CameraListElement> mlist = new List<CInterface.Camera.CsC_CameraListElement>();
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(AvailableCameras)))
            {
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_ListAvailable(new CInterface.Camera.CsC_CameraList(mlist, gca)));
            }

            List<CameraDescriptor> ret = new List<CameraDescriptor>();
            foreach (var c in mlist)
            {
                var conn = TetherConnection.Undefined;
                // An unknown connection value is logged to the console and reported as Undefined,
                // so one odd entry does not fail the whole listing.
                if (!Enum.IsDefined(typeof(TetherConnection), c.mConnection))
                {
                    Console.WriteLine($"{System.Reflection.MethodInfo.GetCurrentMethod().Name}: Invalid connection: {c.mConnection}");
                    conn = TetherConnection.Undefined;
                }
                else
                {
                    conn = (TetherConnection)c.mConnection;
                }
                // Null native strings become empty strings, so name, serial number and address in
                // a descriptor are never null.
                string name = c.mName ?? "";
                string sn = c.mSerialNum ?? "";
                string ip = c.mIPv4 ?? "";
                bool open = c.mIsOpen == CFunctions.kTrue;
                CameraDescriptor cd = new CameraDescriptor(conn, name, sn, open, ip);
                ret.Add(cd);
            }
            return ret;
        }

        /// <param name="serialNum">Serial number of camera to connect to. If null, connect to first camera on USB connection.</param>
        /// <param name="password">Authorization password</param>
        /// <returns>Camera. Closed when the returned Camera is disposed.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_OpenUsb</exception> 
        public static Camera OpenUsbCamera(string serialNum = null, string password = null)
        {
            Int32 cameraId = 0;
            // On a nonzero code this throws before a Camera is constructed, so a failed open
            // leaves no registry entry.
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_OpenUsb(out cameraId, serialNum, password));
            return new Camera(cameraId);
        }

        /// <summary>
        /// Open camera over ethernet and/or wifi.
        /// </summary> 
        /// <param name="ipAddress">Host IP address of camera to connect to; e.g., "1.2.3.4", or the name of the camera of type "cameraname.local".</param>
        /// <param name="password">Authorization password</param>
        /// <param name="timeoutSecs">Connection timeout; if &lt;= 0 then default is used. Default is 20 seconds.</param>
        /// <returns>Camera. Closed when the returned Camera is disposed.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_OpenIp</exception>
        public static Camera OpenIpCamera(string ipAddress, string password = null, int timeoutSecs = 0)
        {
            Int32 cameraId = 0;
            // As with USB, a failed open throws before registration.
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_OpenIp(out cameraId, ipAddress, password, timeoutSecs));
            return new Camera(cameraId);
        }

        /// <returns>IDs for all properties for given camera.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_AllPropertyIds</exception>
        public IEnumerable<uint> AllPropertyIds()
        {
            List<uint> propIdList = new List<uint>();
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(AllPropertyIds)))
            {
                var listElmProp = new CsC_UIntList(propIdList, gca);
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_AllPropertyIds(mCameraId, listElmProp));
            }
            // The caller receives a separate copy, not the list the native call filled.
            List<UInt32> ret = new List<uint>();
            foreach (var id in propIdList)
            {
                ret.Add(id);
            }
            return ret;
        }

        /// <param name="propertyId">Id of the property specified</param>
        /// <returns>Specification of property with given id.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_PropertySpec</exception>
        public PropertySpec PropertySpec(UInt32 propertyId)
        {
            var ret = new PropertySpec();
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(PropertySpec)))
            {
                CsC_StringFactory stringFactory = new CsC_StringFactory(gca);
                CsC_PropertySpecification cspec = new CsC_PropertySpecification(gca);
                // Every field is read from cspec inside this block, before gca is disposed.
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_PropertySpec(mCameraId, propertyId, cspec, stringFactory));
                ret.Id = cspec.mPropertyId;
                ret.Value = ConvertFrom(cspec.mValue);
                ret.Name = cspec.mName?.Cs_GetString() ?? "";
                ret.GroupName = cspec.mGroup?.Cs_GetString() ?? "";
                // Flags go through Convert.ToBoolean; for a numeric field, any nonzero value maps
                // to true.
                ret.ReadOnly = Convert.ToBoolean(cspec.mReadOnly);
                ret.Enabled = Convert.ToBoolean(cspec.mEnabled);
                // Cast without checking that PropertyUserLevel defines the value.
                ret.UserLevel = (PropertyUserLevel)cspec.mUserLevel;
                ret.SelectOnly = Convert.ToBoolean(cspec.mSelectOnly);
                ret.DisplayAsHex = Convert.ToBoolean(cspec.mDisplayAsHex);
                ret.RefreshRequired = Convert.ToBoolean(cspec.mRefreshRequired);
                ret.UnitString = cspec.mUnitString?.Cs_GetString() ?? "";
                ret.Description = cspec.mDescription?.Cs_GetString() ?? "";
                ret.DisplayIndex = cspec.mDisplayIndex;
                ret.Default = ConvertFrom(cspec.mDefault);
                // Range is assigned only when the native spec reports one, so Has is always true
                // on an assigned Range.
                if (Convert.ToBoolean(cspec.mRange.mHas))
                {
                    ret.Range = new PropertyRange();
                    ret.Range.Has = Convert.ToBoolean(cspec.mRange.mHas);
                    ret.Range.Min = ConvertFrom(cspec.mRange.mMin);
                    ret.Range.Max = ConvertFrom(cspec.mRange.mMax);
                }
                // A null value list leaves ValueMapper unset and skips the enum default lookup.
                var valueList = cspec.Cs_GetValueList();
                if (valueList != null)
                {
                    // An empty list also leaves ValueMapper unset rather than assigning a
                    // zero-length array.
                    if (valueList.Count > 0)
                    {
                        ret.ValueMapper = new PropertyValue[valueList.Count];
                        int i = 0;
                        foreach (var val in valueList)
                        {
                            ret.ValueMapper[i++] = ConvertFrom(val);
                        }
                    }

                    // If no list entry matches, Default keeps the value converted from
                    // cspec.mDefault.
                    if (ret.Default.Type == PropertyType.Enum)
                    {
                        // Special case for enum properties: take the default from the first
                        // entry of the value list that has the same value.
                        foreach (var val in valueList)
                        {
                            if (ret.Default.IntValue == val.mInt)
                            {
                                ret.Default = ConvertFrom(val);
                                break;
                            }
                        }
                    }

                }
            }
            return ret;
        }

        /// <summary>
        /// Set a property value.
        /// </summary>
        /// <param name="propertyId">Id of the property being set</param>
        /// <param name="value">The new value for the property</param>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_SetProperty</exception>
        public void SetProperty(UInt32 propertyId, PropertyValue value)
        {
            using (GcHandleCleaner gca = new GcHandleCleaner("Property"))
            {
                CsC_PropertyValue csval = new CsC_PropertyValue();
                // The type tag is copied first. An unsupported type then throws in the switch
                // before anything is sent to the camera.
                csval.mType = (int)value.Type;
                switch (value.Type)
                {
                    case PropertyType.Bool:
                    case PropertyType.Int32:
                    case PropertyType.UInt32:
                    case PropertyType.Int64:
                    case PropertyType.UInt64:
                    case PropertyType.Enum:
                    case PropertyType.Time:
                        // A null IntValue, or a null FloatValue below, is sent as 0 rather than
                        // rejected.
                        csval.mInt = value.IntValue ?? 0;
                        break;
                    case PropertyType.Float64:
                        csval.mDouble = value.FloatValue ?? 0;
                        break;
                    case PropertyType.String:
                        // The string wrapper is registered with gca, and the native call below
                        // runs inside the same using block. A null StringValue is sent as an empty
                        // string.
                        csval.mString = new CsC_String(new System.Text.StringBuilder(value.StringValue ?? ""), gca);
                        break;
                    case PropertyType.Point:
                        // For compound types, a null value writes zeros. A null Rect instead
                        // leaves csval.mRect as constructed.
                        ConvertFromTo(value.PointValue, csval.mPoint);
                        break;
                    case PropertyType.Area:
                        ConvertFromTo(value.AreaValue, csval.mArea);
                        break;
                    case PropertyType.AreaFloat:
                        ConvertFromTo(value.AreaFloatValue, csval.mAreaFloat);
                        break;
                    case PropertyType.Rect:
                        ConvertFromTo(value.RectValue, csval.mRect);
                        break;
                    case PropertyType.ColorRGBFloat:
                    case PropertyType.ColorARGBFloat:
                        ConvertFromTo(value.ColorValue, csval.mColor);
                        break;
                    case PropertyType.Range:
                        ConvertFromTo(value.RangeValue, csval.mRange);
                        break;
                    case PropertyType.RangeFloat:
                        ConvertFromTo(value.RangeFloatValue, csval.mRangeFloat);
                        break;
                    default:
                        throw new SdkException(ErrorCode.kErrorPropertyUnknownType);
                }
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_SetProperty(mCameraId, propertyId, csval));
            }
        }


        /// <param name="propertyId">Id of requested property.</param>
        /// <returns>Current value of a property.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_Property</exception>
        public PropertyValue Property(UInt32 propertyId)
        {
            using (GcHandleCleaner gca = new GcHandleCleaner("Property"))
            {
                CsC_PropertyValue csval = new CsC_PropertyValue();
                // Both string fields get empty buffers before the call, because ConvertFrom calls
                // Cs_GetString on them without a null check.
                csval.mPresentationString = new CsC_String(new System.Text.StringBuilder(), gca);
                csval.mString = new CsC_String(new System.Text.StringBuilder(), gca);
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_Property(mCameraId, propertyId, csval));
                // Conversion happens inside the using block, before gca is disposed.
                return ConvertFrom(csval);
            }
        }

        /// <summary>
        /// Begin an upload of a file of the specified file ID from the host device to the camera. File upload is an 
        /// asychronous operation, so control will return immediately to the caller. To determine whether the upload
        /// is complete the caller must subscribe to the FileTransferDone event, or to an associated event that is
        /// specific to the file. 
        /// 
        /// For example, in order to determine when a firmware upload is complete, subscribe to the 
        /// FirmwareTransferDone event, which is a specialized version of the FileTransferDone event that provides
        /// some additional information that is useful for a firmware upgrade.
        /// </summary>
        /// <param name="fileId">UploadFileId
        /// see cppsdk_enums.h for description/values</param>
        /// <param name="filePath">the path and file name of the file to upload</param>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_UploadFile</exception>
        public void UploadFile(UploadFileId fileId, string filePath)
        {
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_UploadFile(mCameraId, (UInt32)fileId, filePath));

        }

        /// <summary>
        /// Begin a download of a file of the specified file ID from the camera to the host device. File download 
        /// is an asychronous operation, so control will return immediately to the caller. To determine whether 
        /// the download is complete the caller must subscribe to the FileTransferDone event.
        /// </summary>
        /// <param name="fileId">DownloadFileId
        /// see cppsdk_enums.h for description/values</param>
        /// <param name="filePath">the path and file name of the file to download to on the host device</param>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_DownloadFile</exception>
        public void DownloadFile(DownloadFileId fileId, string filePath)
        {
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_DownloadFile(mCameraId, (UInt32)fileId, filePath));
        }


        /// <summary>
        /// Begin an upload of a firmware update file from the host device to the camera.  The host device will handle the 
        /// upload in a non blocking manner.  Returns true if the firmware update uploaded successfully. The camera is prepared
        /// to receive a firmware update if a TransferFirmwareBegin event is received.
        /// </summary>
        /// <param name="fwFilePath">the path to the [Firmware file (zip file)] used to update the firmware of the camera.</param>
        /// <returns>true if the update was transferred successfully else returns false.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_UpdateCameraFirmware</exception>
        [Obsolete("This is deprecated in version 3.1. Please use UploadFile instead")]
        public bool UpdateCameraFirmware(String fwFilePath)
        {
            //Get the file bytes
            byte[] fwFileBuffer = File.ReadAllBytes(fwFilePath);
            // An empty file returns false without calling the native layer. A missing file makes
            // ReadAllBytes throw instead.
            if (fwFileBuffer.Length == 0)
            {
                return false;
            }
            // The size sent is always the full array length.
            UInt64 fwBufferSize = (UInt64)fwFileBuffer.Length;

            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_UpdateCameraFirmware(mCameraId, fwFileBuffer, fwBufferSize));
            return true;
        }


        /// <summary>
        /// Begin an upload of a firmware update file from the host device to the camera.  The host device will handle the 
        /// upload in a non blocking manner.  Returns true if the firmware update is successful. The camera is prepared
        /// to receive a firmware update if a TransferFirmwareBegin event is received.
        /// </summary>
        /// <param name="fwFileBuffer">the bytes of the [Firmware file (zip file)] that will be uploaded to update the firmware of the camera.</param>
        /// <param name="fwBufferSize">the num bytes contained in the [Firmware file (zip file)] .</param>
        /// <returns>true if the update was transferred successfully else returns false. </returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_UpdateCameraFirmware</exception>
        [Obsolete("This is deprecated in version 3.1. Please use UploadFile instead")]
        public bool UpdateCameraFirmware(byte[] fwFileBuffer, UInt64 fwBufferSize)
        {
            Int32 result = CInterface.Camera.CsC_Camera_UpdateCameraFirmware(mCameraId, fwFileBuffer, fwBufferSize);
            // A native failure throws, so this overload never returns false.
            ThrowOnNonSuccess(result);
            return true;
        }

        /// <summary>
        /// Initiates capturing a photo, and puts the image in the image queue of the camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_TriggerCapture</exception>
        public void TriggerCapture()
        {
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_TriggerCapture(mCameraId));
        }

        /// <summary>
        /// Sets the capacity of the attached storage, e.g. if wallpower used and available
        /// </summary>
        /// <param name="capacityMB">capacity in megabytes</param>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_SetHostStorage</exception>
        public void SetHostStorageCapacity(uint capacityMB)
        {
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_SetHostStorage(mCameraId, capacityMB));
        }

        #region ConverterUtilities
        /// <summary>
        /// Maps a native value by its type tag. Undefined and String carry no scalar payload, and
        /// both strings are copied for every type afterwards. An unknown tag throws
        /// kErrorPropertyUnknownType.
        /// </summary>
        private static PropertyValue ConvertFrom(CsC_PropertyValue c_propertyValue)
        {
            PropertyValue value = new PropertyValue((PropertyType)c_propertyValue.mType);
            switch ((PropertyType)c_propertyValue.mType)
            {
                case PropertyType.Bool:
                case PropertyType.Int32:
                case PropertyType.UInt32:
                case PropertyType.Int64:
                case PropertyType.UInt64:
                case PropertyType.Enum:
                case PropertyType.Time:
                    value.IntValue = c_propertyValue.mInt;
                    break;
                case PropertyType.Float64:
                    value.FloatValue = c_propertyValue.mDouble;
                    break;
                case PropertyType.Undefined:
                case PropertyType.String:
                    break;
                case PropertyType.Point:
                    value.PointValue = ConvertFrom(c_propertyValue.mPoint);
                    break;
                case PropertyType.Area:
                    value.AreaValue = ConvertFrom(c_propertyValue.mArea);
                    break;
                case PropertyType.AreaFloat:
                    value.AreaFloatValue = ConvertFrom(c_propertyValue.mAreaFloat);
                    break;
                case PropertyType.Rect:
                    value.RectValue = ConvertFrom(c_propertyValue.mRect);
                    break;
                case PropertyType.ColorRGBFloat:
                case PropertyType.ColorARGBFloat:
                    value.ColorValue = ConvertFrom(c_propertyValue.mColor);
                    break;
                case PropertyType.Range:
                    value.RangeValue = ConvertFrom(c_propertyValue.mRange);
                    break;
                case PropertyType.RangeFloat:
                    value.RangeFloatValue = ConvertFrom(c_propertyValue.mRangeFloat);
                    break;
                default:
                    throw new SdkException(ErrorCode.kErrorPropertyUnknownType);
            }

            value.StringValue = c_propertyValue.mString.Cs_GetString();
            value.PresentationString = c_propertyValue.mPresentationString.Cs_GetString();
            return value;
        }

        /// <summary>
        /// Position and size go through the point and area overloads.
        /// </summary>
        internal static ValueRect ConvertFrom(CsC_ValueRect c_rect)
        {
            return new ValueRect()
            {
                Pos = ConvertFrom(c_rect.pos),
                Size = ConvertFrom(c_rect.size)
            };
        }

        private static ValuePoint ConvertFrom(CsC_ValuePoint c_point)
        {
            return new ValuePoint()
            {
                X = c_point.x,
                Y = c_point.y
            };
        }

        private static ValueColorFloat ConvertFrom(CsC_ValueColorFloat c_color)
        {
            return new ValueColorFloat()
            {
                Alpha = c_color.alpha,
                Red = c_color.red,
                Green = c_color.green,
                Blue = c_color.blue
            };
        }

        internal static ValueArea ConvertFrom(CsC_ValueArea c_area)
        {
            return new ValueArea()
            {
                Width = c_area.width,
                Height = c_area.height
            };
        }

        private static ValueAreaFloat ConvertFrom(CsC_ValueAreaFloat c_area)
        {
            return new ValueAreaFloat()
            {
                Width = c_area.width,
                Height = c_area.height
            };
        }

        private static ValueRange ConvertFrom(CsC_ValueRange c_range)
        {
            return new ValueRange()
            {
                Min = c_range.min,
                Max = c_range.max
            };
        }

        private static ValueRangeFloat ConvertFrom(CsC_ValueRangeFloat c_range)
        {
            return new ValueRangeFloat()
            {
                Min = c_range.min,
                Max = c_range.max
            };
        }

        /// <summary>
        /// A null rect returns early and leaves c_rect unchanged, whereas the other overloads below
        /// write zeros for null.
        /// </summary>
        internal static void ConvertFromTo(ValueRect rect, CsC_ValueRect c_rect)
        {
            if (null == rect)
            {
                return;
            }

            ConvertFromTo(rect.Pos, c_rect.pos);
            ConvertFromTo(rect.Size, c_rect.size);
        }

        internal static void ConvertFromTo(ValuePoint point, CsC_ValuePoint c_point)
        {
            // A null point writes 0 to both coordinates.
            c_point.x = point?.X ?? 0;
            c_point.y = point?.Y ?? 0;
        }

        private static void ConvertFromTo(ValueColorFloat color, CsC_ValueColorFloat c_color)
        {
            c_color.alpha = color?.Alpha ?? 0;
            c_color.red = color?.Red ?? 0;
            c_color.green = color?.Green ?? 0;
            c_color.blue = color?.Blue ?? 0;
        }

        private static void ConvertFromTo(ValueArea area, CsC_ValueArea c_area)
        {
            c_area.width = area?.Width ?? 0;
            c_area.height = area?.Height ?? 0;
        }

        private static void ConvertFromTo(ValueAreaFloat area, CsC_ValueAreaFloat c_area)
        {
            c_area.width = area?.Width ?? 0;
            c_area.height = area?.Height ?? 0;
        }

        private static void ConvertFromTo(ValueRange range, CsC_ValueRange c_range)
        {
            c_range.min = range?.Min ?? 0;
            c_range.max = range?.Max ?? 0;
        }

        private static void ConvertFromTo(ValueRangeFloat range, CsC_ValueRangeFloat c_range)
        {
            c_range.min = range?.Min ?? 0;
            c_range.max = range?.Max ?? 0;
        }
        #endregion
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Uses only the id and makes no native call, so it still works after Close.
            return $"GARTARO.CameraSdk.{nameof(Camera)}: Id={mCameraId}";
        }

        #region Dispose
        /// <summary>
        /// Adds cleanup of specific camera object instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after Dispose(true) keeps the finalizer from attempting a
            // second Close.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Adds cleanup of specific camera object instance.
        /// </summary>
        /// <param name="disposing">true = users's call; false = destructor and when containing object is destroyed (forgotten to close camera)</param>
        protected virtual void Dispose(bool disposing)
        {
            // The lock plus the disposed flag make Close run at most once per instance, even when
            // Dispose is called concurrently.
            lock (disposeMutex)
            {
                if (disposed)
                {
                    return;
                }
                try
                {
                    // The user call and the finalizer both close the native camera; the disposing
                    // flag does not change this path.
                    Close();
                }
                // These exeptions likely indicate the Camera is already closed. Since we are
                // trying to close it again here to ensure it is cleaned up properly, it is ok
                // to ignore.
                catch (SdkException) { }

                // Set only after Close was attempted. An exception other than SdkException leaves
                // disposed false, so a later Dispose tries again.
                disposed = true;
            }
        }
        #endregion

        /// <returns>a stored image handle for each image known to the SDK</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_AllImages</exception>
        public IEnumerable<IStoredImageHandle> AllImages()
        {
            using (var gc = new GcHandleCleaner("imagelist"))
            {
                CsC_StringFactory stringFactory = new CsC_StringFactory(gc);
                List<CsC_StoredImageHandle> list = new List<CsC_StoredImageHandle>();
                var listElm = new CInterface.Camera.CsC_ImageList(list, gc);
                ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_AllImages(mCameraId, listElm, stringFactory));
                // The query is deferred. ToArray below forces it while gc is still undisposed, and
                // OrderBy sorts by Id ascending.
                var ret = from csc in list select new StoredImageHandle(csc);
                var ordered = ret.OrderBy(i => i.Id);
                return ordered.ToArray();
            }
        }

        /// <summary> Gives access to subscriptions to different streams by the camera. </summary>
        public SubscriptionManager Subscriptions
        {
            get
            {
                lock (_subscriptionMutex)
                {
                    // Created once per Camera. If any of the three native calls throws, the field
                    // stays null and the next access retries from the start.
                    if (_subscriptionManager == null)
                    {
                        // Previews
                        CsC_Subscription pSub = new CsC_Subscription();
                        SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_SubscriptionManager_Previews(mCameraId, pSub));
                        // Live
                        CsC_Subscription lSub = new CsC_Subscription();
                        SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_SubscriptionManager_LiveView(mCameraId, lSub));
                        // Full image
                        CsC_Subscription fSub = new CsC_Subscription();
                        SdkException.ThrowOnNonSuccess(CInterface.Subscriptions.CsC_SubscriptionManager_FullImages(mCameraId, fSub));
                        _subscriptionManager = new SubscriptionManager()
                        {
                            Previews = new PreviewSubscription() { cSub = pSub },
                            LiveView = new LiveViewSubscription() { lvSub = lSub },
                            FullImages = new FullImageSubscription () { fiSub = fSub }
                        };
                    }
                }
                // Read outside the lock. The field is assigned only once, under the lock, so later
                // readers all get the same instance.
                return _subscriptionManager;
            }
        }

        /// <summary>
        /// Enables access to additional feature run-time capabilities on a particular camera model.
        /// </summary>
        /// <remarks>Due to constraints on other platforms (e.g., iOS), GARTARO-Camera-Sdk does not provide the ability
        /// to load shared object libraries (e.g., dylibs) via the command LoadLibrary. This function will
        /// check if the feature pack licensing information is valid for the model and serial number of the
        /// associated cameraId, will file an error if not.  If so, this function will enable the additional 
        /// serialId message interface and additionally returns the number of additional serialId messages provided.
        /// This can then be used to determine the additional serialIds being exposed by this feature pack.
        /// </remarks>
        /// <param name="featurePackKey">Proprietary key used to enable specific feature packs.</param>
        /// <returns>The the number of additional message serialId supplied by the feature pack.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_EnableFeaturePack</exception>
        public UInt32 EnableFeaturePack(byte[] featurePackKey)
        {
            // Checked before the native call because the array length is also passed to it.
            if (featurePackKey == null)
            {
                throw new ArgumentNullException(nameof(featurePackKey));
            }
            UInt32 result = 0;
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_EnableFeaturePack(mCameraId, featurePackKey, (UInt32)featurePackKey.Length, out result));
            return result;
        }

        /// <summary>
        /// Determines if a camera supports feature requests via the standard eventing mechanism.
        /// </summary>
        /// <returns>True if the camera supports feature pack requests during runtime.</returns>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Camera_SupportsFeaturePackRequests</exception>
        public bool SupportsFeaturePackRequests()
        {
            Byte sup = 0;
            ThrowOnNonSuccess(CInterface.Camera.CsC_Camera_SupportsFeaturePackRequests(mCameraId, out sup));
            // Any byte other than kTrue is reported as false.
            return sup == CFunctions.kTrue;
        }
    }
}
