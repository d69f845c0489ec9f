using System.ComponentModel;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols;
using ParLib.Protocols.Firmware;
using ParLib.Protocols.UploadDownload;
using ParLib.Protocols.UploadDownload.Messages;

namespace ParLib.Workers
{
	/// <summary>
	/// Event-driven detector. DataReceived queues raw serial bytes and the worker thread parses
	/// them one at a time through a two-state machine.
	/// </summary>
	public class DetectWorker : BackgroundWorker
	{
		private SerialPort _port;

		/// <summary>
		/// Used for holding how many bytes we've seen
		/// </summary>
		private long _totalBytes;

		/// <summary>
		/// Whether or not to keep going
		/// </summary>
		private volatile bool _running;

		/// <summary>
		/// Used for DetectProgress
		/// </summary>
		private DetectProgress _progress;

		/// <summary>
		/// Data queue
		/// </summary>
		private ConcurrentQueue<byte> _queue;

		public SerialPort Port
		{
			get { return _port; }
			protected set { _port = value; }
		}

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

		public DetectWorker(SerialPort port)
			: this(port, -1)
		{
		}

		public DetectWorker(SerialPort port, long timeout)
		{
			Port = port;
			Timeout = timeout;
			_queue = new ConcurrentQueue<byte>();
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			DoWork += Detect_DoWork;
		}

		/// <summary>
		/// Runs on the serial port's event thread. An IOException leaves numBytes at 0, so nothing
		/// is queued for that event.
		/// </summary>
		private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			SerialPort sp = sender as SerialPort;
			var t = new byte[256];
			int numBytes = 0;
			try
			{
				numBytes = sp.Read(t, 0, t.Length);
			}
			catch (System.IO.IOException)
			{
			}

			// The byte count feeds progress reports only.
			_totalBytes += numBytes;

			for (int i = 0; i < numBytes; ++i)
			{
				_queue.Enqueue(t[i]);
			}
		}

		public void Transmit(SerialPort port, UploadDownloadMessage msg)
		{
			port.Write(msg.Data, 0, msg.Data.Length);
		}

		/// <summary>
		/// The process that detects a drive
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Detect_DoWork(object sender, DoWorkEventArgs e)
		{
			var t = new byte[256];

			var state = DetectState.HANDSHAKE;

			var parser = new UploadDownload();

			var stopWatch = new Stopwatch();

			bool timedOut = false;

			_progress = new DetectProgress();
			_running = true;
			_totalBytes = 0;

			Drive = null;

			// Setup the data received handler, so we know when there's data available; a run that
			// failed to open the port left it attached
			Port.DataReceived -= Port_DataReceived;
			Port.DataReceived += Port_DataReceived;

			if (!Port.IsOpen)
			{
				Port.Open();
			}

			// Send a "handshake" to get things going
			Transmit(_port, new PcHandshake());

			stopWatch.Start();

			while (_running)
			{
				if (CancellationPending)
				{
					e.Cancel = true;
					_running = false;
					break;
				}

				// A Timeout of zero or less disables the limit. The default -1 waits until a drive
				// is found or the worker is cancelled.
				if (Timeout > 0 && stopWatch.ElapsedMilliseconds > Timeout)
				{
					_running = false;
					timedOut = true;
					break;
				}

				byte b;
				// With an empty queue the loop polls straight away, keeping cancellation and
				// timeout checks responsive.
				if (_queue.TryDequeue(out b))
				{
					UploadDownloadMessage rxMsg = parser.process(b);

					if (rxMsg != null) // we got an actual message
					{
						switch (state)
						{
							// Any complete message advances the state; its type is not checked
							// here.
							case DetectState.HANDSHAKE:
								// Issue a "download" command to start off the parameter list detection
								Transmit(_port, new PcDownloadStart());

								state = DetectState.DOWNLOAD_STARTED;
								break;

							case DetectState.DOWNLOAD_STARTED:
								if (rxMsg is PcDownloadStart)
								{
									// Drive identification data starts at offset 6 of the reply.
									Drive = ParItemFactory.ParseDrive(rxMsg.Data, 6);
									_running = false;
								}

								// A reply other than PcDownloadStart drops back to HANDSHAKE, so
								// the next message triggers another download start.
								state = DetectState.HANDSHAKE;
								break;

							default:
								// Ignore any ACK or other messages
								Transmit(_port, new PcHandshake());
								break;
						}

						_progress.ByteCount = _totalBytes;
						ReportProgress(0, _progress);
					}
				}
			}

			if (Drive != null)
			{
				Detected?.Invoke(this, new DriveDetectedEventArgs(Drive));
			}

			if (timedOut)
			{
				TimedOut?.Invoke(this, new WorkerTimeoutEventArgs(Timeout));
			}

			// Close and remove event handler
			Port.DataReceived -= Port_DataReceived;
			if (AutoCloseSerialPort) Port.Close();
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
			DOWNLOAD_STARTED
		}
	}
}
