/*
 * Carries a detected drive to Detected handlers; the workers here set only Drive, leaving Port
 * null.
 */
using System;
using System.IO.Ports;
using ParLib.Drives;
using ParLib.Items;

namespace ParLib.Workers
{
	public class DriveDetectedEventArgs : EventArgs
	{
		public Drive Drive { get; set; }
		public SerialPort Port { get; set; }

		public DriveDetectedEventArgs()
		{
		}

		public DriveDetectedEventArgs(Drive drive)
		{
			Drive = drive;
		}
	}
}
