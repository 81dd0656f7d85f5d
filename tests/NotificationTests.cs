/*
 * Exercises the notification Listener with xUnit facts: the identity and categories of event
 * types, SDK events raised when an IP camera opens and closes, per-property value and
 * specification notifications on a USB camera, catch-all delivery, and how WaitForNotification
 * times out or is woken up. Each test creates its own Listener and enables the notifications it
 * wants before it causes the camera action. It then blocks on WaitForNotification with a timeout.
 * Received events are disposed through using blocks or an explicit Dispose. A timeout surfaces as
 * an SdkException, and several tests rely on that to prove that no further event arrives.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static GARTARO.CameraSdk.Tests.Helpers;

namespace GARTARO.CameraSdk.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void EventTypesHaveDistinctIdsNamesAndTheirCategory()
        {
            // The array mixes the three event-type classes, so the distinct-id check below proves
            // that ids don't collide across EventType, PropertyEventType and SdkEventType, not
            // only within one class.
            BaseEventType[] types =
            {
                EventType.Invalid, EventType.CameraImageReady, EventType.CameraLiveViewStarted, EventType.CameraImageAdded,
                EventType.FirmwareTransferDone, EventType.FileTransferDone, PropertyEventType.PropertyValueChange,
                PropertyEventType.PropertySpecificationChange, SdkEventType.SdkWakeUp, SdkEventType.CameraOpened, SdkEventType.CameraClosed
            };
            Assert.Equal(types.Length, types.Select(t => t.Id).Distinct().Count());
            Assert.Equal("CameraImageReady", EventType.CameraImageReady.Name);
            Assert.Equal(EventCategory.Property, PropertyEventType.PropertyValueChange.Category);
            Assert.Equal(EventCategory.Image, EventType.CameraImageReady.Category);
            Assert.Equal(EventCategory.Sdk, SdkEventType.CameraOpened.Category);
            Assert.Equal(EventCategory.Transfer, EventType.FileTransferDone.Category);
            Assert.Equal(EventCategory.Camera, EventType.CameraLiveViewStarted.Category);
            // Equality is checked through both the operators and Equals, so each path is exercised
            // separately.
            Assert.True(EventType.CameraImageReady == EventType.CameraImageReady);
            Assert.True(EventType.CameraImageReady != EventType.CameraImageAdded);
            Assert.True(SdkEventType.CameraOpened.Equals(SdkEventType.CameraOpened));
            Assert.False(SdkEventType.CameraOpened.Equals(SdkEventType.CameraClosed));
        }

        [Fact]
        public void ListenerReceivesTheOpeningAndClosingOfACamera()
        {
            using (var listener = new Listener())
            {
                // Both SDK events are enabled before OpenIpCamera runs, so the CameraOpened event
                // it raises is already requested when it happens.
                listener.EnableNotification(SdkEventType.CameraOpened);
                listener.EnableNotification(SdkEventType.CameraClosed);
                // The camera isn't wrapped in using because the test closes it explicitly, to
                // raise CameraClosed while the listener is still alive.
                Camera camera = Camera.OpenIpCamera("127.0.0.1");
                using (INotificationEvent opened = listener.WaitForNotification(3000))
                {
                    Assert.Equal(SdkEventType.CameraOpened, opened.Type);
                    Assert.True(opened.IsSdkEvent);
                    Assert.False(opened.IsPropertyEvent);
                    // Assert.Same checks reference identity: the event must hand back the very
                    // Camera object that OpenIpCamera returned.
                    Assert.Same(camera, opened.Camera);
                    Assert.Equal("GT100002", opened.CameraInfo.Serial);
                    Assert.Equal("127.0.0.1", opened.CameraInfo.IpAddress);
                    Assert.Equal(TetherConnection.TCPIP, opened.CameraInfo.Connection);
                    // An SDK open event carries no preview buffer, so Preview is expected to be
                    // null.
                    Assert.Null(opened.Preview);
                    Assert.Contains("SdkCameraOpened", opened.ToString());
                }
                camera.Close();
                using (INotificationEvent closed = listener.WaitForNotification(3000))
                {
                    Assert.Equal(SdkEventType.CameraClosed, closed.Type);
                    // CameraInfo must still describe the camera in the closed event, after Close
                    // has run.
                    Assert.Equal("IQ4 100MP", closed.CameraInfo.Name);
                }
            }
        }

        [Fact]
        public void PropertyListenerReceivesValueAndSpecificationChanges()
        {
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                // Ids are looked up by name through the Helpers PropertyId function. ISO and
                // Shutter get notifications, while Exposure Mode is only written to drive changes.
                uint iso = PropertyId(camera, "ISO"), shutter = PropertyId(camera, "Shutter"), mode = PropertyId(camera, "Exposure Mode");
                listener.EnableNotification(camera, iso, PropertyEventType.PropertyValueChange);
                // Shutter is watched for specification changes only, not for changes of its value.
                listener.EnableNotification(camera, shutter, PropertyEventType.PropertySpecificationChange);
                camera.SetProperty(iso, Helpers.Enum(400));
                using (INotificationEvent changed = listener.WaitForNotification(3000))
                {
                    Assert.Equal(PropertyEventType.PropertyValueChange, changed.Type);
                    Assert.True(changed.IsPropertyEvent);
                    Assert.Equal(iso, changed.PropertyId);
                    Assert.NotNull(changed.CameraId);
                    Assert.Same(camera, changed.Camera);
                }
                // Setting Exposure Mode to 0 is expected to change Shutter's specification, and
                // that event is the one awaited here.
                camera.SetProperty(mode, Helpers.Enum(0));
                using (INotificationEvent disabled = listener.WaitForNotification(3000))
                {
                    Assert.Equal(PropertyEventType.PropertySpecificationChange, disabled.Type);
                    Assert.Equal(shutter, disabled.PropertyId);
                }
                // Switching the mode back to 1 raises another event, which is taken and disposed
                // unchecked so it can't be confused with the check below.
                camera.SetProperty(mode, Helpers.Enum(1));
                listener.WaitForNotification(3000).Dispose();
                // After ISO notifications are disabled, the ISO write must produce nothing, and
                // the 100 ms wait must end in kErrorNotificationTimeOut.
                listener.DisableNotification(camera, iso, PropertyEventType.PropertyValueChange);
                camera.SetProperty(iso, Helpers.Enum(100));
                Assert.Equal(ErrorCode.kErrorNotificationTimeOut, Assert.Throws<SdkException>(() => listener.WaitForNotification(100)).ErrorCode);
            }
        }

        [Fact]
        public void CatchAllListenerReceivesEventsNotEnabledByType()
        {
            using (var listener = new Listener())
            {
                // Catch-all delivers events that were never enabled by type, which is why
                // CameraImageAdded can be awaited without an EnableNotification call.
                listener.EnableCatchAllNotifications(true);
                using (Camera camera = Camera.OpenUsbCamera())
                {
                    camera.TriggerCapture();
                    // The predicate limits the match to events from this camera.
                    WaitFor(listener, EventType.CameraImageAdded, e => e.Camera == camera).Dispose();
                }
                listener.EnableCatchAllNotifications(false);
                // Takes queued events until a 100 ms wait throws, so leftovers from the capture
                // can't satisfy the check made after catch-all is turned off.
                while (true)
                {
                    try { listener.WaitForNotification(100).Dispose(); }
                    catch (SdkException) { break; }
                }
                // Opening and disposing a camera raises SDK events; with catch-all off and nothing
                // enabled by type, none may reach the listener.
                Camera.OpenUsbCamera().Dispose();
                Assert.Throws<SdkException>(() => listener.WaitForNotification(100));
            }
        }

        [Fact]
        public void WaitForNotificationTimesOutOrIsWokenUp()
        {
            using (var listener = new Listener())
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                Assert.Equal(ErrorCode.kErrorNotificationTimeOut, Assert.Throws<SdkException>(() => listener.WaitForNotification(200)).ErrorCode);
                // The 200 ms timeout must really block: the elapsed time must lie between 150 and
                // 2000 ms.
                Assert.InRange(watch.ElapsedMilliseconds, 150, 2000);
                // A background task blocks for up to 5000 ms, and the 100 ms sleep gives it time
                // to enter the wait before WakeUpWaitingThread is called.
                Task<INotificationEvent> waiting = Task.Run(() => listener.WaitForNotification(5000));
                System.Threading.Thread.Sleep(100);
                listener.WakeUpWaitingThread();
                // Result blocks until the woken wait returns. A wake-up comes back as an SdkWakeUp
                // event, not as a timeout exception.
                using (INotificationEvent woken = waiting.Result)
                {
                    Assert.Equal(SdkEventType.SdkWakeUp, woken.Type);
                }
            }
        }
    }
}
