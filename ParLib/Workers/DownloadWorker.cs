using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;
using ParLib.Drives;
using ParLib.Items;
using ParLib.Protocols.UploadDownload;
using ParLib.Protocols.UploadDownload.Messages;
using ParLib.Protocols;

namespace ParLib.Workers
{
	/// <summary>
	/// Request/reply download. Each state sends a message and waits through WriteReadJaltadex, and
	/// replyMsg carries the last reply into the next loop pass.
	/// </summary>
	public class DownloadWorker : BackgroundWorker
	{
		/// <summary>
		/// Used for detected ParItems
		/// </summary>
		private List<ParItem> _Items;

		/// <summary>
		/// Used for holding how many bytes we've seen
		/// </summary>
		private long _totalBytes;

		/// <summary>
		/// Whether or not to keep going
		/// </summary>
		private volatile bool _running;

		/// <summary>
		/// Used for DownloadProgress
		/// </summary>
		private DownloadProgress _progress;

		/// <summary>
		/// Data queue
		/// </summary>
		private ConcurrentQueue<byte> _queue;

		public long Timeout
		{
			get;

			set;
		}

		/// <summary>
		/// Property for the items
		/// </summary>
		public List<ParItem>  Items
		{
			get { return _Items; }
			protected set { _Items = value; }
		}

		/// <summary>
		/// Property for the detected drive
		/// </summary>
		public Drive Drive { get; protected set; }

		/// <summary>
		/// Whether or not we just want to look for a drive,
		/// or if we want to get all the individual Items
		/// </summary>
		public bool JustDriveInfo { get; set; }


		/// <summary>
		/// Convenience method for getting all the bytes as a space-separated hex string
		/// </summary>
		/// <param name="ba"></param>
		/// <returns></returns>
		public static string ByteArrayToString(byte[] ba)
		{
			return ByteArrayToString(ba, 0, ba.Length);
		}

		/// <summary>
		/// Convert some bytes to a space-separated hex string
		/// </summary>
		/// <param name="ba"></param>
		/// <param name="offset"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string ByteArrayToString(byte[] ba, int offset, int len)
		{
			// Three characters per byte ("xx "). For example, 2 bytes give "0a ff ".
			var hex = new StringBuilder(ba.Length * 3);
			for (int i = 0; i < len; ++i)
				hex.AppendFormat("{0:x2} ", ba[offset + i]);
			return hex.ToString();
		}

		public DownloadWorker() :
			this(-1, false)
		{
		}

		public DownloadWorker(long timeout, bool justDriveInfo = false)
		{
			Timeout = timeout;
			JustDriveInfo = justDriveInfo;
			_queue = new ConcurrentQueue<byte>();
			WorkerReportsProgress = true;
			WorkerSupportsCancellation = true;
			DoWork += Download_DoWork;
		}

		public void Transmit(UploadDownloadMessage msg)
		{
			COMPort.Write(msg.Data, 0, msg.Data.Length);
		}

		/// <summary>
		/// A list parameter can arrive split over several messages. Positions are merged into the
		/// first item with the same name, so ParameterCount counts names, not messages.
		/// </summary>
		private void addPositionsToExistingListItemOrCreateNew(ListParItem item)
		{
			// see if a drive parameter with the same name already exists
			int foundIndex = Items.FindIndex(list => list.Name.Equals(item.Name));

			if (foundIndex >= 0)
			{
				ParItem foundItem = Items[foundIndex];                         // grab the previously created item

				// If the existing item with that name is not a list item, the new positions are
				// dropped.
				if (foundItem != null && foundItem is ListParItem)
				{
					((ListParItem)foundItem).Positions.AddRange(item.Positions);  // add new part of same item to previous item
				}
			}
			else  // Item does not exist
			{
				Items.Add(item);
				_progress.ParameterCount++;
			}
		}

		/// <summary>
		/// The process that downloads the drive's parameters
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Download_DoWork(object sender, DoWorkEventArgs e)
		{
			var t = new byte[256];

			var stopWatch = new Stopwatch();

			var state = DownloadState.HANDSHAKE;

			var parser = new UploadDownload();

			var pcNextItemSend = new PcNextItemSend();

			bool nextItemResponse = true;  // used to report back any failed nextItem transactions
			UploadDownloadMessage replyMsg = null;  // used for capture return messages.

			_progress = new DownloadProgress();
			_running = true;

			this.Items = new List<ParItem>();

			COMPort.ResetByteCounter();
			COMPort.CleanBuffers();

			// transmit a handshake and verify a good initial reply. If no reply there is no drive and we should return.
			if (!COMPort.WriteReadJaltadex(new PcHandshake(), parser, out replyMsg))
			{
				nextItemResponse = false;
				_running = false;
			}
				while (_running)
				{
					if (CancellationPending)
					{
						e.Cancel = true;
						break;
					}
					switch (state)
					{
						case DownloadState.HANDSHAKE:
							if (!COMPort.WriteReadJaltadex(new PcDownloadStart(), parser, out replyMsg))
							{
								nextItemResponse = false;
								_running = false;
							}

							state = DownloadState.DOWNLOAD_STARTED;
							break;

						case DownloadState.DOWNLOAD_STARTED:
							// Any other reply restarts from HANDSHAKE, which sends the download
							// start again.
							if (replyMsg is PcDownloadStart)
							{
								Drive = ParItemFactory.ParseDrive(replyMsg.Data, 6);

								if (!JustDriveInfo)
								{
									// Raised to 2000 ms for the item loop. It is restored after
									// the loop ends.
									COMPort.ReadTimeout = 2000;   // some drives are slower responding to nextItem requests therefore allow more time for comm.
									if (!COMPort.WriteReadJaltadex(pcNextItemSend, parser, out replyMsg))
									{
										nextItemResponse = false;
										_running = false;
									}
									state = DownloadState.NEXTITEM;
								}
								else
								{
									_running = false;
								}
							}
							else
							{
								state = DownloadState.HANDSHAKE;
							}
							break;

						case DownloadState.NEXTITEM:

							if (replyMsg is PcNextItemSend)
							{  // got valid nextItem reply so now sending back PcNextItemSend to go one.
								ParItem item = ParItemFactory.Build(Drive, replyMsg.Data, 6);

								// Aliases are registered only for Hpv900S2 drives and only for
								// names not already aliases.
								if (item != null && !ParUtilities.IsAlias(item.Name) && Drive is Hpv900S2)
								{
									ParUtilities.AddAlias(item);
								}

								if (item != null)
								{
									if (item is ListParItem)
									{
										addPositionsToExistingListItemOrCreateNew((ListParItem)item);
									}
									else
									{
										Items.Add(item);
										_progress.ParameterCount++;
									}
								}

								if (!COMPort.WriteReadJaltadex(pcNextItemSend, parser, out replyMsg))
								{
									nextItemResponse = false;
									_running = false;
								}

							}
							else if (replyMsg is PcDownloadContinue)
							{
								// Continuation messages only add positions; a non-list item built
								// from one is ignored.
								ParItem item = ParItemFactory.Build(Drive, replyMsg.Data, 6);
								if (item != null && item is ListParItem)
								{
									addPositionsToExistingListItemOrCreateNew((ListParItem)item);
								}

								if (!COMPort.WriteReadJaltadex(new PcDownloadContinue(), parser, out replyMsg))
								{
									nextItemResponse = false;
									_running = false;
								}
							}
							else if (replyMsg is DriveFaultNoNextItem)
							{
								// normal closure when drive is unable to retrieve more parameters
								_running = false;
							}

							// got an ACK so just absorb it and retry the nextItem
							else if (replyMsg is DriveHandshake)
							{
								// A DriveHandshake is an ACK, so this reads the next reply without
								// sending anything.
								COMPort.ReadJaltadex(parser, out replyMsg);
							}
							else if (!COMPort.WriteReadJaltadex(new PcNextItemResend(),parser, out replyMsg))
							{
								nextItemResponse = false;
								_running = false;
							}
							break;

						default:
							state = DownloadState.HANDSHAKE;
							break;
					}

					_progress.ByteCount = COMPort.ByteCounter;
					ReportProgress(0, _progress);
				}
			// Runs on every exit path from the loop, including cancellation and failure.
			COMPort.ReadTimeout = 135;  // must set back for a standard com port!!! or will cause lockups
			// The firmware version is appended last as a menu 3 list item marked not to be
			// uploaded.
			if (!JustDriveInfo && Drive != null)  // manually build a firmware parameter to add at the end
			{
				Items.Add(GetFirmwareParameter());
			}
			if (!nextItemResponse)
			{
				// Thrown after items are gathered. BackgroundWorker reports it as the completion
				// error, so Items may be partly filled.
				throw new TimeoutException("No response from the drive");
			}
			else if (Drive != null)
			{
				// A null version becomes an empty string so the tree display never receives null.
				Drive.TreeDisplayVersion = (Drive.Version != null) ? Drive.Version : "";
			}
		}


		private ParItem GetFirmwareParameter()
		{
			List<ListParItem.Position> positions = new List<ListParItem.Position>();
			positions.Add(new ListParItem.Position { Value = 0, Name = Drive.Version });
			ListParItem listItem = new ListParItem(positions);

			listItem.ItemNo = 0; listItem.MenuNo = 3;
			listItem.SubMenuNo = 0; listItem.TypeNo = 0; listItem.Value = 0;
			listItem.Name = "Firmware Version";
			listItem.ShouldBeUploaded = false;
			return listItem;
		}



		/// <summary>
		/// Some growth space for progress, 
		/// e.g. ReportProgress(0, new DownloadProgress(5)); // 6 total items detected so far
		/// </summary>
		public class DownloadProgress
		{
			/// <summary>
			/// Property for holding the parameter count
			/// </summary>
			public long ParameterCount { get; set; }
			/// <summary>
			/// Property for holding the byte count
			/// </summary>
			public long ByteCount { get; set; }
		}

		private enum DownloadState
		{
			HANDSHAKE,
			DOWNLOAD_STARTED,
			NEXTITEM
		}
	}

}
