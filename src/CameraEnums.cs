using System;

namespace GARTARO.CameraSdk
{
	/// <summary>
	/// Masks used to define the output device for capture operations.
	/// </summary>
	public enum DeviceMask
	{
		/// <summary>
		/// No output device for capture operations.
		/// </summary>
		None = 0,

		/// <summary>
		/// Masks used to define host output device for capture operations.
		/// </summary>
		Host = 1,

		/// <summary>
		/// Masks used to define expansion card output device for capture operations.
		/// </summary>
		Xqd = 2,

		/// <summary>
		/// Masks used to define storage (SD) card output device for capture operations.
		/// </summary>
		Sd = 4,

		/// <summary>
		/// Masks used to define expansion card JPEG output device for capture operations.
		/// </summary>
		XqdJpeg = 8,

		/// <summary>
		/// Masks used to define storage (SD) card JPEG output device for capture operations.
		/// </summary>
		SdJpeg = 16
	};


	/// <summary>
	/// Type-safe enum class defining all file transfer identifiers
	/// </summary>
	public enum DownloadFileId : uint
	{
		/// <summary>
		/// Identifies the file transfer as the connected camera's diagnostic log.
		/// </summary>
		DiagnosticLog = 104,

		/// <summary>
		/// Identifies the file transfer as the connected camera's system diagnostic log.
		/// </summary>
		SystemDiagnosticLog = 107,

		/// <summary>
		/// Identifies the file transfer as a custom file.
		/// </summary>
		CustomFile = 201
	}


	/// <summary>
	/// Values are implicit, running from 0 for Undefined to 13 for FirmwareTransferError. Inserting
	/// or reordering members renumbers every later one, and anything storing or comparing the
	/// numbers shifts with it. Unlike the native event-type list, this enum has no members for
	/// image added, removed or edited, previews, tiles, file transfers or SDK events.
	/// </summary>
	public enum CameraEventId
	{
		/// <summary>
		/// No event has been passed to waitfornotification
		/// </summary>
		Undefined,

		/// <summary>
		/// The camera has started from a captured image (i.e. before image bytes are sent)
		/// </summary>
		ImageTransferBegin,

		/// <summary>
		/// The camera has completed a % of sending an image (e.g. update your transfer progress bar)
		/// </summary>
		ImageTransferProgress,

		/// <summary>
		/// The camera has completed sending an image to the host
		/// </summary>
		ImageReady,

		/// <summary>
		/// The camera has been disconnected from the host
		/// </summary>
		Disconnected,

		/// <summary>
		/// The camera has begun sending a live view stream
		/// </summary>
		LiveViewStarted,

		/// <summary>
		/// The camera has stopped sending a live view stream
		/// </summary>
		LiveViewStopped,

		/// <summary>
		/// The camera has sent a new live view image to the host
		/// </summary>
		NewLiveViewImage,

		/// <summary>
		/// The camera has added a new property (e.g. running in developer mode)
		/// </summary>
		PropertyAdded,

		/// <summary>
		/// The camera has removed an existing property (e.g. running in developer mode)
		/// </summary>
		PropertyRemoved,

		/// <summary>
		/// The camera has started receiving a firmware update
		/// </summary>
		FirmwareTransferBegin,

		/// <summary>
		/// The camera is partway through processing a firmware update package.
		/// </summary>
		FirmwareTransferProgress,

		/// <summary>
		/// The camera has completed processing the firmware update
		/// </summary>
		FirmwareTransferDone,

		/// <summary>
		/// A firmware error has occured on the camera
		/// </summary>
		FirmwareTransferError
	}
}
