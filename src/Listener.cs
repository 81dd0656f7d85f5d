using GARTARO.CameraSdk.CInterface;
using System;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Receives the notifications it enabled, from every camera or from one camera, in a queue of its own.
    /// </summary>
    public class Listener : IDisposable
    {
        private readonly UInt32 mListenerId;
        private readonly object mDisposeMutex = new object();
        private bool mDisposed;

        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_Create</exception>
        public Listener()
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_Create(out mListenerId));
        }

        /// <summary>
        /// Receive the events of the given type, from any camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_EnableNotification</exception>
        public void EnableNotification(BaseEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_EnableNotification(mListenerId, eventType.mHandle));
        }

        /// <summary>
        /// Receive the events of the given type from the given camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_EnableCameraNotification</exception>
        public void EnableNotification(Camera camera, BaseEventType eventType)
        {
            EnableCameraNotification(camera.mCameraId, eventType);
        }

        internal void EnableCameraNotification(int cameraId, BaseEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_EnableCameraNotification(mListenerId, cameraId, eventType.mHandle));
        }

        /// <summary>
        /// Receive the value changes, or the specification changes, of a property of the given camera.
        /// </summary>
        /// <param name="camera">Camera of the property.</param>
        /// <param name="propertyId">Id of the property.</param>
        /// <param name="eventType"><see cref="PropertyEventType.PropertyValueChange"/> or <see cref="PropertyEventType.PropertySpecificationChange"/>.</param>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_EnablePropertyNotification</exception>
        public void EnableNotification(Camera camera, UInt32 propertyId, PropertyEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_EnablePropertyNotification(mListenerId, camera.mCameraId, propertyId, IsSpecificationChange(eventType)));
        }

        /// <summary>
        /// Stop receiving the events of the given type, from any camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_DisableNotification</exception>
        public void DisableNotification(BaseEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_DisableNotification(mListenerId, eventType.mHandle));
        }

        /// <summary>
        /// Stop receiving the events of the given type from the given camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_DisableCameraNotification</exception>
        public void DisableNotification(Camera camera, BaseEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_DisableCameraNotification(mListenerId, camera.mCameraId, eventType.mHandle));
        }

        /// <summary>
        /// Stop receiving the value changes, or the specification changes, of a property of the given camera.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_DisablePropertyNotification</exception>
        public void DisableNotification(Camera camera, UInt32 propertyId, PropertyEventType eventType)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_DisablePropertyNotification(mListenerId, camera.mCameraId, propertyId, IsSpecificationChange(eventType)));
        }

        private static byte IsSpecificationChange(PropertyEventType eventType)
        {
            return eventType == PropertyEventType.PropertySpecificationChange ? CFunctions.kTrue : CFunctions.kFalse;
        }

        /// <summary>
        /// Receive every event, enabled by type or not.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_EnableCatchAllNotifications</exception>
        public void EnableCatchAllNotifications(bool enable)
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_EnableCatchAllNotifications(mListenerId, enable ? CFunctions.kTrue : CFunctions.kFalse));
        }

        /// <summary>
        /// Waits for the next notification of this listener. Dispose the event when done with it.
        /// </summary>
        /// <param name="timeoutMs">Longest wait in milliseconds; if zero, the SDK's default.</param>
        /// <returns>The next notification event.</returns>
        /// <exception cref="SdkException">With <see cref="ErrorCode.kErrorNotificationTimeOut"/> when no event came in time.</exception>
        public INotificationEvent WaitForNotification(UInt32 timeoutMs = 0)
        {
            using (GcHandleCleaner gca = new GcHandleCleaner(nameof(WaitForNotification)))
            {
                Notifications.CsC_NotificationEventHandle eventHandle = new Notifications.CsC_NotificationEventHandle();
                SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_WaitForNotification(mListenerId, eventHandle, timeoutMs, new CsC_StringFactory(gca)));
                return new NotificationEvent(eventHandle);
            }
        }

        /// <summary>
        /// Makes a thread waiting in <see cref="WaitForNotification"/> return an <see cref="SdkEventType.SdkWakeUp"/> event.
        /// </summary>
        /// <exception cref="SdkException">Forwarded from CInterface.CsC_Listener_WakeUpWaitingThread</exception>
        public void WakeUpWaitingThread()
        {
            SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_WakeUpWaitingThread(mListenerId));
        }

        /// <summary>
        /// Destroys the listener.
        /// </summary>
        public void Dispose()
        {
            lock (mDisposeMutex)
            {
                if (!mDisposed)
                {
                    mDisposed = true;
                    SdkException.ThrowOnNonSuccess(Notifications.CsC_Listener_Destroy(mListenerId));
                }
            }
        }
    }
}
