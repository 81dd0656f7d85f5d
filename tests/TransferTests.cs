/*
 * Tests file uploads and downloads, firmware updates and feature-pack keys on USB and IP cameras.
 * AssertTransfer checks each transfer on the Listener: it expects a begin event, then a progress
 * event, then waits for the done event. For that to work, the transfer event types must be
 * enabled, or catch-all turned on, before the transfer starts. Temporary files come from
 * Path.GetTempFileName and are deleted at the end of each test.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using static GARTARO.CameraSdk.Tests.Helpers;

namespace GARTARO.CameraSdk.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// The first two events must arrive in order: begin, then progress at 1 to 100 percent. The
        /// done event is taken with WaitFor and must report exactly 100.
        /// </summary>
        private static void AssertTransfer(Listener listener, BaseEventType begin, BaseEventType progress, BaseEventType done)
        {
            using (INotificationEvent ev = listener.WaitForNotification(3000)) { Assert.Equal(begin, ev.Type); Assert.True(ev.IsTransferEvent); }
            using (INotificationEvent ev = listener.WaitForNotification(3000)) { Assert.Equal(progress, ev.Type); Assert.InRange(ev.TransferProgressPercent.Value, 1, 100); }
            using (INotificationEvent ev = WaitFor(listener, done)) { Assert.Equal(100, ev.TransferProgressPercent); }
        }

        [Fact]
        public void UploadedFileDownloadsAgainAndTheLogNamesWhatWasDone()
        {
            // GetTempFileName creates both files empty, so the download target already exists
            // before the first transfer.
            string upload = Path.GetTempFileName(), download = Path.GetTempFileName();
            // The content is 20 ASCII bytes, which matches the "(20 bytes)" expected in the log
            // below.
            File.WriteAllBytes(upload, Encoding.ASCII.GetBytes("custom settings 1234"));
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                // Catch-all stands in for enabling each transfer event type one by one.
                listener.EnableCatchAllNotifications(true);
                camera.UploadFile(UploadFileId.CustomFile, upload);
                AssertTransfer(listener, EventType.FileTransferBegin, EventType.FileTransferProgress, EventType.FileTransferDone);
                camera.DownloadFile(DownloadFileId.CustomFile, download);
                AssertTransfer(listener, EventType.FileTransferBegin, EventType.FileTransferProgress, EventType.FileTransferDone);
                // The round trip must return the uploaded bytes unchanged.
                Assert.Equal(File.ReadAllBytes(upload), File.ReadAllBytes(download));

                // The diagnostic log overwrites the same download file and must name the uploaded
                // path and its size.
                camera.DownloadFile(DownloadFileId.DiagnosticLog, download);
                string log = File.ReadAllText(download);
                Assert.Contains("GT100001", log);
                Assert.Contains("Transferred custom file " + upload + " (20 bytes)", log);

                // A missing source file doesn't make UploadFile throw; the failure arrives as a
                // FileTransferError event instead.
                camera.UploadFile(UploadFileId.CustomFile, upload + ".missing");
                WaitFor(listener, EventType.FileTransferError).Dispose();
                // Casting 999 to the file-id enums gives unsupported ids, which are rejected
                // synchronously with kErrorFileTransferUnsupportedFileId.
                Assert.Equal(ErrorCode.kErrorFileTransferUnsupportedFileId, Assert.Throws<SdkException>(() => camera.DownloadFile((DownloadFileId)999, download)).ErrorCode);
                Assert.Equal(ErrorCode.kErrorFileTransferUnsupportedFileId, Assert.Throws<SdkException>(() => camera.UploadFile((UploadFileId)999, upload)).ErrorCode);
            }
            File.Delete(upload);
            File.Delete(download);
        }

        [Fact]
        public void FirmwareUpdatesBringFirmwareTransferEvents()
        {
            string firmware = Path.GetTempFileName();
            // The bytes are written as they are. The test checks only the events and the return
            // values, not what the file contains.
            File.WriteAllBytes(firmware, new byte[] { 0x50, 0x4B, 3, 4, 1, 2, 3, 4 });
            using (Camera camera = Camera.OpenUsbCamera())
            using (var listener = new Listener())
            {
                listener.EnableNotification(camera, EventType.FirmwareTransferBegin);
                listener.EnableNotification(camera, EventType.FirmwareTransferProgress);
                listener.EnableNotification(camera, EventType.FirmwareTransferDone);
                // The same file is sent three ways: through UploadFile with the FirmwareUpdate id,
                // by path, and as a byte array of length 8. Each way must produce a full begin,
                // progress and done sequence.
                camera.UploadFile(UploadFileId.FirmwareUpdate, firmware);
                AssertTransfer(listener, EventType.FirmwareTransferBegin, EventType.FirmwareTransferProgress, EventType.FirmwareTransferDone);
                Assert.True(camera.UpdateCameraFirmware(firmware));
                AssertTransfer(listener, EventType.FirmwareTransferBegin, EventType.FirmwareTransferProgress, EventType.FirmwareTransferDone);
                Assert.True(camera.UpdateCameraFirmware(File.ReadAllBytes(firmware), 8));
                AssertTransfer(listener, EventType.FirmwareTransferBegin, EventType.FirmwareTransferProgress, EventType.FirmwareTransferDone);
                // An empty firmware file makes UpdateCameraFirmware return false instead of
                // throwing.
                File.WriteAllBytes(firmware, new byte[0]);
                Assert.False(camera.UpdateCameraFirmware(firmware));
            }
            File.Delete(firmware);
        }

        [Fact]
        public void FeaturePackKeysAreRefused()
        {
            using (Camera usb = Camera.OpenUsbCamera())
            using (Camera ip = Camera.OpenIpCamera("127.0.0.1"))
            {
                // Any key is refused with kErrorFeaturePackKeyMismatch, and a null key throws
                // ArgumentNullException.
                Assert.Equal(ErrorCode.kErrorFeaturePackKeyMismatch, Assert.Throws<SdkException>(() => usb.EnableFeaturePack(Encoding.ASCII.GetBytes("ANY-KEY"))).ErrorCode);
                Assert.Throws<ArgumentNullException>(() => usb.EnableFeaturePack(null));
                // Feature-pack requests are supported on the USB camera but not on the IP camera.
                Assert.True(usb.SupportsFeaturePackRequests());
                Assert.False(ip.SupportsFeaturePackRequests());
            }
        }
    }
}
