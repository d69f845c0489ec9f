/*
 * Handler signature for events that report a detected serial port.
 */
namespace ZalroRel
{
	public delegate void SerialPortDetectedHandler(object sender, SerialPortDetectedEventArgs e);
}
