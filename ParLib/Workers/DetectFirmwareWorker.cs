using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Protocols.Firmware;
using ParLib.Protocols.Firmware.Messages;
using ParLib.Protocols.UploadDownload.Messages;

namespace ParLib.Workers
{
	/// <summary>
	/// Detects a drive with a ping followed by a version request. Detected is raised only when the
	/// version reply parses into a drive.
	/// </summary>
	public class DetectFirmwareWorker : BackgroundWorker
	{
		/// <summary>
		/// Used for DetectProgress
		/// </summary>
		private DetectProgress _progress;

		/// <summary>
		/// Used for holding how many bytes we've seen
		/// </summary>
		private long _totalBytes;

		public Drive Drive { get; protected set; }
		public long Timeout { get; set; }
		public bool AutoCloseSerialPort { get; set; }

		/// <summary>
		/// This is the event that is fired when we've detected a drive
		/// </summary>
		public event DriveDetectedHandler Detected;

		/// <summary>
		/// This is the event that is fired when we've timed out
		/// </summary>
		public event WorkerTimeoutHandler TimedOut;

		public DetectFirmwareWorker()
			: this(-1)
		{
		}

		public DetectFirmwareWorker(long timeout, bool autoClosePort)
			: this(timeout)
		{
			AutoCloseSerialPort = autoClosePort;
		}

		public DetectFirmwareWorker(long timeout)
		{
			Timeout = timeout;
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			DoWork += Detect_DoWork;
		}

		public void Transmit(FirmwareMessage msg)
		{
			COMPort.Write(msg.Data, 0, msg.Data.Length);
		}

		/// <summary>
		/// The process that detects a drive
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Detect_DoWork(object sender, DoWorkEventArgs e)
		{
			var buffer = new byte[256];

			var fw = new Firmware();

			var stopWatch = new Stopwatch();

			int running = 0;

			_progress = new DetectProgress();
			_totalBytes = 0;

			// Cleared first so a failed run never leaves an earlier run's drive visible.
			Drive = null;

			FirmwareMessage reply;
			// The calls short-circuit, so the version request is only sent if the ping got a
			// reply. The reply must be a VersionMessage, otherwise Drive stays null.
			if (
				COMPort.WriteReadJaltadex(new PingMessage(), fw, out reply) &&
				COMPort.WriteReadJaltadex(new VersionMessage(), fw, out reply) &&
				reply is VersionMessage
			)
			{
				Drive = ParItemFactory.ParseDrive((VersionMessage)reply); 
			}

			if (Drive != null)
			{
				// This runs inside DoWork on the worker thread, so WPF handlers must dispatch to
				// the UI thread themselves.
				Detected?.Invoke(this, new DriveDetectedEventArgs(Drive));
			}

			if (running != 0)
			{
				TimedOut?.Invoke(this, new WorkerTimeoutEventArgs(Timeout));
			}
		}

		public class DetectProgress
		{
			/// <summary>
			/// Property for holding the byte count
			/// </summary>
			public long ByteCount { get; set; }
		}

		private enum DetectState
		{
			HANDSHAKE,
			GET_VERSION
		}
	}
}
