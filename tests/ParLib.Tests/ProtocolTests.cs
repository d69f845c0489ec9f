/*
 * Tests the legacy upload/download parser, firmware command framing, a menu-name-to-register
 * lookup and MemoBus read-request framing. The Parse helper feeds bytes one at a time into a
 * single UploadDownload instance, so parser state carries over between calls, as the split-frame
 * test relies on.
 */
using ParLib.Protocols.Firmware;
using ParLib.Protocols.Firmware.Messages;
using ParLib.Protocols.UploadDownload;
using ParLib.Protocols.UploadDownload.Messages;
using ParLib.Protocols.UploadDownload.Messages.MemoBus;
using Xunit;

namespace ParLib.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Each byte goes to process, and null results are dropped, so the list holds only the
        /// messages it returned.
        /// </summary>
        private static List<UploadDownloadMessage> Parse(UploadDownload parser, IEnumerable<byte> bytes)
        {
            return bytes.Select(parser.process).Where(m => m != null).ToList();
        }

        [Fact]
        public void LegacyFramesComeOutAsTheirMessages()
        {
            var store = new PcStoreItem(1, 0, 0, 48, 350);
            // The 48 shows up as 0x30, and 350 as 0x01, 0x5E with the high byte first.
            Assert.Equal(new byte[] { 0x02, 0x06, 0, 0, 0, 0x08, 1, 0, 0, 0x30, 0, 0, 0x01, 0x5E, 0x60 }, store.Data);

            // Noise before a frame, and a frame split over calls, as the serial queue delivers them.
            var parser = new UploadDownload();
            // This call stops five bytes into the frame, and the leading noise must be skipped, so
            // nothing comes out yet.
            var first = Parse(parser, new byte[] { 0x00, 0x00, 0x55 }.Concat(store.Data.Take(5)));
            var messages = Parse(parser, store.Data.Skip(5).Concat(new PcDownloadStart().Data).Concat(new DriveFaultNoNextItem().Data));

            Assert.Empty(first);
            Assert.Collection(messages,
                m => Assert.Equal(store.Data, Assert.IsType<PcStoreItem>(m).Data),
                m => Assert.IsType<PcDownloadStart>(m),
                m => Assert.IsType<DriveFaultNoNextItem>(m));
        }

        [Fact]
        public void LegacyFrameWithBadChecksumIsDropped()
        {
            byte[] bad = new PcNextItemSend().Data;
            // Changing the last byte makes the frame fail its check, and the parser must still
            // find the handshake that follows it.
            bad[bad.Length - 1]++;

            var messages = Parse(new UploadDownload(), bad.Concat(new PcHandshake().Data));

            Assert.IsType<PcHandshake>(Assert.Single(messages));
        }

        [Fact]
        public void FirmwareCommandsSumToZeroAndParseAsThemselves()
        {
            foreach (FirmwareMessage command in new FirmwareMessage[] { new EraseMessage(), new AbortMessage(), new ResetMessage() })
            {
                // A byte sum that is a multiple of 256, such as 256 or 512, gives 0 here.
                Assert.Equal(0, command.Data.Sum(b => b) % 256);
                Assert.IsType(command.GetType(), FirmwareMessageFactory.Build(command.Data));
            }
        }

        [Fact]
        public void StandardMenuNameGivesItsRegister()
        {
            Assert.True(new IxbezaInterfaceParamIterator("10105_3").getRegisterForName("d1-01", out int register));
            // 4101 is 0x1005.
            Assert.Equal(4101, register);
        }

        [Fact]
        public void MemoBusRetrySendsTheSameFrame()
        {
            var message = new ReadValueParam(77);
            message.setN(1);
            message.appendCRC();
            byte[] first = message.Data;
            // Repeating setN and appendCRC must leave the frame unchanged rather than add a second
            // CRC.
            message.setN(1);
            message.appendCRC();

            // 77 appears as 0x00, 0x4D, the count 1 as 0x00, 0x01, and the last two bytes are the
            // CRC.
            Assert.Equal(new byte[] { 0x01, 0x67, 0x00, 0x03, 0x00, 0x4D, 0x00, 0x01, 0x82, 0xD6 }, first);
            Assert.Equal(first, message.Data);
            Assert.Equal(first, new ReadValueParam(77, 1).Data);
        }
    }
}
