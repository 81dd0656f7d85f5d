/*
 * Shared helpers for the camera tests. They find a property id by its name, wait on a listener for
 * a matching event, copy an image buffer's native memory into a managed array and build an Enum
 * property value.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace GARTARO.CameraSdk.Tests
{
    internal static class Helpers
    {
        public static uint PropertyId(Camera camera, string name)
        {
            // Reads the spec of each id in turn until a name matches; First throws
            // InvalidOperationException when no property has that name.
            return camera.AllPropertyIds().First(id => camera.PropertySpec(id).Name == name);
        }

        /// <summary>Waits for the next event of the given type that matches, disposing the others.</summary>
        public static INotificationEvent WaitFor(Listener listener, BaseEventType type, Func<INotificationEvent, bool> match = null)
        {
            while (true)
            {
                // Each wait is capped at 3000 ms, so if nothing matches the loop ends with the
                // SdkException of the timeout.
                INotificationEvent ev = listener.WaitForNotification(3000);
                if (ev.Type == type && (match == null || match(ev)))
                {
                    return ev;
                }
                // Events that don't match are disposed here; the matching one is returned open,
                // and the caller must dispose it.
                ev.Dispose();
            }
        }

        /// <summary>The bytes of the buffer's native memory.</summary>
        public static byte[] Bytes(IImageBuffer buffer)
        {
            var bytes = new byte[buffer.Data.Size];
            // Copies exactly Data.Size bytes from the native address, so the array always matches
            // the buffer's length.
            Marshal.Copy(buffer.Data.Address, bytes, 0, bytes.Length);
            return bytes;
        }

        public static PropertyValue Enum(long value)
        {
            return new PropertyValue(PropertyType.Enum) { IntValue = value };
        }
    }
}
