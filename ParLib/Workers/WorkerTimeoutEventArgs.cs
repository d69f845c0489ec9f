/*
 * Gives TimedOut handlers the timeout, in milliseconds, that a detection worker exceeded.
 */
using System;

namespace ParLib.Workers
{
	public class WorkerTimeoutEventArgs : EventArgs
	{
		public long Timeout { get; set; }

		public WorkerTimeoutEventArgs()
		{

		}

		public WorkerTimeoutEventArgs(long timeout)
		{
			Timeout = timeout;
		}
	}
}
