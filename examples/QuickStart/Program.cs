/*
 * Walks through a basic session: lists the detected cameras, opens the first USB camera, prints
 * the first four property specifications and sets ISO, then triggers a capture, waits for the
 * image-ready notification and prints its preview, and finally lists the stored images.
 */
using System;
using System.Linq;
using GARTARO.CameraSdk;

// Lists the cameras, opens the first USB camera, reads and sets properties, captures an image
// with a preview subscription and lists the stored images.
foreach (CameraDescriptor c in Camera.AvailableCameras())
{
    Console.WriteLine($"Camera {c.Name} {c.SerialNumber} on {c.Connection} {c.IpAddress}");
}

using (Camera camera = Camera.OpenUsbCamera())
using (Listener listener = new Listener())
{
    Console.WriteLine($"Opened {camera} over {camera.ConnectionType()}");
    uint iso = 0;
    foreach (uint id in camera.AllPropertyIds().Take(4))
    {
        PropertySpec spec = camera.PropertySpec(id);
        Console.WriteLine($"{spec.Name} ({spec.GroupName}, {spec.Value.Type}): {camera.Property(id).PresentationString} {spec.UnitString}");
        // Keeps the id of the property named ISO if it is among the first four; otherwise iso
        // stays 0.
        iso = spec.Name == "ISO" ? id : iso;
    }
    camera.SetProperty(iso, new PropertyValue(PropertyType.Enum) { IntValue = 400 });
    Console.WriteLine($"ISO set to {camera.Property(iso).PresentationString}");

    camera.Subscriptions.Previews.Subscribe(ImageFormat.RGB24);
    listener.EnableNotification(camera, EventType.CameraImageReady);
    camera.TriggerCapture();
    // Throws SdkException if no notification arrives within 5000 ms; disposing ready frees the
    // event and disposing preview releases its buffer.
    using (INotificationEvent ready = listener.WaitForNotification(5000))
    using (IPreview preview = ready.Preview)
    {
        Console.WriteLine($"Preview of image {preview.ImageId}: {preview.DestinationWidth}x{preview.DestinationHeight} {preview.Format}, {preview.Data.Size} bytes");
    }

    foreach (IStoredImageHandle image in camera.AllImages())
    {
        Console.WriteLine($"Stored image {image.Id}: {image.Filename}");
        image.Dispose();
    }
    camera.Close();
}
