using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static GARTARO.CameraSdk.Tests.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARTARO.CameraSdk.Tests
{
    /// <summary>
    /// Every test here drives the same attached cameras, and settings carry over between opens, so
    /// tests restore what they change. A camera that is still open refuses a second open, which is
    /// why test parallelization is turned off for the assembly.
    /// </summary>
    public class CameraTests
    {
        [Fact]
        public void AvailableCamerasListsTheAttachedCamerasAndTheirOpenState()
        {
            // Single throws unless there is exactly one camera of each connection type.
            var usb = Camera.AvailableCameras().Single(c => c.Connection == TetherConnection.USB3);
            var ip = Camera.AvailableCameras().Single(c => c.Connection == TetherConnection.TCPIP);
            Assert.Equal("IQ4 150MP", usb.Name);
            Assert.Equal("GT100001", usb.SerialNumber);
            Assert.Equal("", usb.IpAddress);
            Assert.Equal("127.0.0.1", ip.IpAddress);
            Assert.False(usb.IsOpen);
            using (Camera.OpenUsbCamera(usb.SerialNumber))
            {
                Assert.True(Camera.AvailableCameras().Single(c => c.SerialNumber == usb.SerialNumber).IsOpen);
            }
            Assert.False(Camera.AvailableCameras().Single(c => c.SerialNumber == usb.SerialNumber).IsOpen);
        }

        [Fact]
        public void OpenUsbCameraOpensTheFirstUsbCameraUntilClosed()
        {
            Camera camera = Camera.OpenUsbCamera();
            Assert.True(camera.IsOpen());
            Assert.Equal(TetherConnection.USB3, camera.ConnectionType());
            // The call without a serial opened GT100001, so opening it again by serial fails
            // rather than sharing the connection.
            Assert.Equal(ErrorCode.kErrorCameraConnectionLimitReached, Assert.Throws<SdkException>(() => Camera.OpenUsbCamera("GT100001")).ErrorCode);
            camera.Close();
            Assert.False(camera.IsOpen());
            // After Close, IsOpen still answers, but camera calls throw kErrorCameraNotOpen.
            Assert.Equal(ErrorCode.kErrorCameraNotOpen, Assert.Throws<SdkException>(() => camera.ConnectionType()).ErrorCode);
            Assert.Equal(ErrorCode.kErrorCameraNotOpen, Assert.Throws<SdkException>(() => camera.AllPropertyIds()).ErrorCode);
            using (Camera again = Camera.OpenUsbCamera("GT100001"))
            {
                Assert.True(again.IsOpen());
            }
            Assert.Equal(ErrorCode.kErrorCameraNotFound, Assert.Throws<SdkException>(() => Camera.OpenUsbCamera("NO-SUCH-SERIAL")).ErrorCode);
            // GT100002 is the IP camera; OpenUsbCamera searches only USB cameras.
            Assert.Equal(ErrorCode.kErrorCameraNotFound, Assert.Throws<SdkException>(() => Camera.OpenUsbCamera("GT100002")).ErrorCode);
        }

        [Fact]
        public void OpenIpCameraOpensTheCameraAtThatAddress()
        {
            Camera camera = Camera.OpenIpCamera("127.0.0.1");
            Assert.Equal(TetherConnection.TCPIP, camera.ConnectionType());
            camera.Dispose();
            Assert.False(camera.IsOpen());
            Assert.Equal(ErrorCode.kErrorCameraNotOpen, Assert.Throws<SdkException>(() => camera.TriggerCapture()).ErrorCode);
            using (Camera byName = Camera.OpenIpCamera("GT100002.local"))
            {
                Assert.Equal(TetherConnection.TCPIP, byName.ConnectionType());
            }
            // Malformed addresses (three parts, or an octet of 256) fail as invalid. A well-formed
            // address with no camera fails as not found.
            Assert.Equal(ErrorCode.kErrorCameraInvalidIpAddress, Assert.Throws<SdkException>(() => Camera.OpenIpCamera("127.0.0")).ErrorCode);
            Assert.Equal(ErrorCode.kErrorCameraInvalidIpAddress, Assert.Throws<SdkException>(() => Camera.OpenIpCamera("127.0.0.256")).ErrorCode);
            Assert.Equal(ErrorCode.kErrorCameraNotFound, Assert.Throws<SdkException>(() => Camera.OpenIpCamera("127.0.0.2")).ErrorCode);
        }

        [Fact]
        public void PropertySpecDescribesTheProperty()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                // Distinct guards against a property id being listed twice.
                Assert.Equal(21, camera.AllPropertyIds().Distinct().Count());
                PropertySpec iso = camera.PropertySpec(PropertyId(camera, "ISO"));
                Assert.Equal("Exposure", iso.GroupName);
                Assert.Equal("Sensor sensitivity", iso.Description);
                Assert.Equal(PropertyUserLevel.kPropertyUserLevelBasic, iso.UserLevel);
                Assert.True(iso.Enabled && iso.SelectOnly && !iso.ReadOnly);
                Assert.Equal(0, iso.DisplayIndex);
                Assert.Null(iso.Range);
                // Select-only: the allowed values come only from ValueMapper, so Range is null.
                // Index 3 is 800.
                Assert.Equal(new long?[] { 100, 200, 400, 800, 1600, 3200 }, iso.ValueMapper.Select(v => v.IntValue));
                Assert.Equal("ISO 800", iso.ValueMapper[3].PresentationString);
                Assert.Equal("ISO 100", iso.Default.PresentationString);

                PropertySpec shutter = camera.PropertySpec(PropertyId(camera, "Shutter"));
                Assert.Equal(PropertyType.Float64, shutter.Value.Type);
                Assert.Equal("s", shutter.UnitString);
                Assert.Equal(1.0 / 125, shutter.Default.FloatValue);
                Assert.True(shutter.Range.Has);
                Assert.Equal(1.0 / 8000, shutter.Range.Min.FloatValue);
                Assert.Equal(60, shutter.Range.Max.FloatValue);
                Assert.Null(shutter.ValueMapper);

                PropertySpec firmware = camera.PropertySpec(PropertyId(camera, "Firmware Version"));
                Assert.True(firmware.ReadOnly);
                Assert.Equal("1.0.0", firmware.Value.StringValue);
            }
        }

        [Fact]
        public void PropertyRoundTripsAValueOfEachType()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                var types = new HashSet<PropertyType>();
                foreach (uint id in camera.AllPropertyIds())
                {
                    PropertySpec spec = camera.PropertySpec(id);
                    if (spec.ReadOnly)
                    {
                        continue;
                    }
                    // spec was read before the change, so spec.Value still holds the original
                    // value. Restoring it keeps later tests starting from the same settings.
                    PropertyValue value = Changed(spec);
                    camera.SetProperty(id, value);
                    Assert.Equal(Describe(value), Describe(camera.Property(id)));
                    camera.SetProperty(id, spec.Value);
                    Assert.Equal(Describe(spec.Value), Describe(camera.Property(id)));
                    types.Add(spec.Value.Type);
                }
                // Only writable properties count here. A type added without its own case falls to
                // the integer branch.
                Assert.Equal(17, types.Count);
                PropertyValue iso = camera.Property(PropertyId(camera, "ISO"));
                Assert.Equal("ISO 100", iso.PresentationString);
                Assert.Equal("", iso.StringValue);
            }
        }

        [Fact]
        public void SetPropertyRefusesWhatTheCameraDoesNotAllow()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            {
                uint iso = PropertyId(camera, "ISO"), shutter = PropertyId(camera, "Shutter"), mode = PropertyId(camera, "Exposure Mode");
                // 100 s is a Float64 above Shutter's maximum of 60. For ISO, which is an Enum, it
                // is the wrong type.
                var longExposure = new PropertyValue(PropertyType.Float64) { FloatValue = 100 };
                Assert.Equal(ErrorCode.kErrorPropertyNotFound, Assert.Throws<SdkException>(() => camera.SetProperty(9999, Helpers.Enum(1))).ErrorCode);
                Assert.Equal(ErrorCode.kErrorPropertyIsReadOnly, Assert.Throws<SdkException>(() => camera.SetProperty(PropertyId(camera, "Host Storage Capacity"), new PropertyValue(PropertyType.UInt32) { IntValue = 1 })).ErrorCode);
                Assert.Equal(ErrorCode.kErrorPropertyWrongType, Assert.Throws<SdkException>(() => camera.SetProperty(iso, longExposure)).ErrorCode);
                Assert.Equal(ErrorCode.kErrorPropertyOutOfRange, Assert.Throws<SdkException>(() => camera.SetProperty(shutter, longExposure)).ErrorCode);
                Assert.Equal(ErrorCode.kErrorPropertyValueNotInList, Assert.Throws<SdkException>(() => camera.SetProperty(iso, Helpers.Enum(150))).ErrorCode);
                camera.SetProperty(mode, Helpers.Enum(0));
                Assert.False(camera.PropertySpec(shutter).Enabled);
                // This is the same 100 s value that failed with kErrorPropertyOutOfRange above.
                // While the property is disabled, the disabled check is reported ahead of the
                // range check.
                Assert.Equal(ErrorCode.kErrorPropertyIsDisabled, Assert.Throws<SdkException>(() => camera.SetProperty(shutter, longExposure)).ErrorCode);
                // Re-enables Shutter for later tests.
                camera.SetProperty(mode, Helpers.Enum(1));
                Assert.True(camera.PropertySpec(shutter).Enabled);
            }
        }

        /// <summary>
        /// Builds a value that differs from the property's current value in every type, so a no-op
        /// write cannot pass the round trip. The Float64 case assumes the current value is below
        /// Range.Max; Shutter goes from 1/125 to 60.
        /// </summary>
        private static PropertyValue Changed(PropertySpec spec)
        {
            PropertyType type = spec.Value.Type;
            var value = new PropertyValue(type);
            switch (type)
            {
                case PropertyType.Enum: return spec.ValueMapper.First(v => v.IntValue != spec.Value.IntValue);
                case PropertyType.Float64: value.FloatValue = spec.Range.Max.FloatValue; break;
                case PropertyType.String: value.StringValue = "Studio camera"; break;
                case PropertyType.Point: value.PointValue = new ValuePoint { X = 10, Y = -20 }; break;
                case PropertyType.Area: value.AreaValue = new ValueArea { Width = 30, Height = 40 }; break;
                // 1.5, 2.25, 0.25 and 0.75 are exact in binary, so they compare equal through
                // Describe after the round trip.
                case PropertyType.AreaFloat: value.AreaFloatValue = new ValueAreaFloat { Width = 1.5f, Height = 2.25f }; break;
                case PropertyType.Rect: value.RectValue = new ValueRect { Pos = new ValuePoint { X = 1, Y = 2 }, Size = new ValueArea { Width = 3, Height = 4 } }; break;
                case PropertyType.ColorRGBFloat:
                case PropertyType.ColorARGBFloat: value.ColorValue = new ValueColorFloat { Alpha = 1, Red = 0.25f, Green = 0.5f, Blue = 0.75f }; break;
                case PropertyType.Range: value.RangeValue = new ValueRange { Min = -1, Max = 2 }; break;
                case PropertyType.RangeFloat: value.RangeFloatValue = new ValueRangeFloat { Min = 0.25f, Max = 4 }; break;
                // For integer types without a range, 1 - (v & 1) is always 0 or 1 and never equals
                // v. For example, 0 becomes 1, 1 becomes 0 and 6 becomes 1.
                default: value.IntValue = spec.Range != null ? spec.Range.Max.IntValue : 1 - (spec.Value.IntValue & 1); break;
            }
            return value;
        }

        /// <summary>
        /// Puts every field into one string, with absent nested parts left empty, so each field is
        /// compared. StringValue counts only for String properties; an Enum value carries an empty
        /// StringValue.
        /// </summary>
        private static string Describe(PropertyValue v)
        {
            return string.Join("|", v.Type, v.IntValue, v.FloatValue, v.Type == PropertyType.String ? v.StringValue : "",
                v.PointValue?.X, v.PointValue?.Y, v.AreaValue?.Width, v.AreaValue?.Height, v.AreaFloatValue?.Width, v.AreaFloatValue?.Height,
                v.RectValue?.Pos?.X, v.RectValue?.Pos?.Y, v.RectValue?.Size?.Width, v.RectValue?.Size?.Height,
                v.ColorValue?.Alpha, v.ColorValue?.Red, v.ColorValue?.Green, v.ColorValue?.Blue,
                v.RangeValue?.Min, v.RangeValue?.Max, v.RangeFloatValue?.Min, v.RangeFloatValue?.Max);
        }
    }
}
