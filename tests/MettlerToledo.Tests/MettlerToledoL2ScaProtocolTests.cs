/*
 * Tests MettlerToledoL2ScaProtocol.Packet and sending. A lone byte parses as ACK or NAK, and an
 * STX, record, data, ETX frame parses into a command and ExtData. Malformed input throws
 * DeviceException with CultureStrings.CorruptAnswer, and built packets start with EOT. Sending
 * fails before Connect, and Send01 also fails when the line is open but nothing answers.
 */
using System.Diagnostics;
using System.Text;
using QuaneRen.Devices.IO;
using QuaneRen.Devices.Scales.MettlerToledo;
using ScaleStandIn;
using Xunit;
using Packet = QuaneRen.Devices.Scales.MettlerToledo.MettlerToledoL2ScaProtocol.Packet;
using Command = QuaneRen.Devices.Scales.MettlerToledo.MettlerToledoL2ScaProtocol.Command;

namespace MettlerToledo.Tests
{
    public class MettlerToledoL2ScaProtocolTests
    {
        [Fact]
        public void LoneByteIsAckOrNak()
        {
            Assert.Equal(Command.Ack, new Packet(new byte[] {0x06}).Command);
            Assert.Equal(Command.Nak, new Packet(new byte[] {0x15}).Command);
        }

        [Fact]
        public void FrameGivesCommandAndExtData()
        {
            // Bytes are STX, '1', '1', ESC, '0', ETX: record 11 becomes the command, and the bytes
            // between the record and ETX become ExtData.
            var packet = new Packet(Encoding.ASCII.GetBytes("\x000211\x001b0\x0003"));

            Assert.Equal(Command.Command11, packet.Command);
            Assert.Equal(Encoding.ASCII.GetBytes("\x001b0"), packet.ExtData);
        }

        /// <summary>
        /// Cases in order: empty input, a lone EOT, no ETX, EOT in place of ETX, ETX in place of
        /// STX, and a record that is not digits.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("\x0004")]
        [InlineData("\x000201")]
        [InlineData("\x000201\x001b0\x0004")]
        [InlineData("\x000301\x001b0\x0003")]
        [InlineData("\x0002x1\x001b0\x0003")]
        public void CorruptAnswerThrows(string answer)
        {
            var exception = Assert.Throws<DeviceException>(() => new Packet(Encoding.ASCII.GetBytes(answer)));
            Assert.Equal(CultureStrings.CorruptAnswer, exception.Message);
        }

        [Fact]
        public void PacketDataIsFramed()
        {
            // Framing puts EOT before STX, then writes the record digits, the data and ETX.
            var packet = new Packet(Command.Command10, new byte[] {0x1b, 0x30});

            Assert.Equal(Encoding.ASCII.GetBytes("\x0004\x000210\x001b0\x0003"), packet.PacketData);
        }

        [Fact]
        public void SendBeforeConnectThrows()
        {
            // Connect was never called, so the protocol has no port.
            var exception = Assert.Throws<DeviceException>(() => new MettlerToledoL2ScaProtocol().SendEnq());
            Assert.Equal(CultureStrings.DeviceNotOpen, exception.Message);
        }

        [Fact]
        public void Send01WithoutAnswerThrows()
        {
            // socat creates COM12, but nothing reads its other end, so Send01 waits out the read
            // timeout and gets no reply.
            Process line = Scale.StartLine("COM12");
            var protocol = new MettlerToledoL2ScaProtocol();
            try
            {
                protocol.Connect(new Port(PortType.Com, 12));
                var exception = Assert.Throws<DeviceException>(() => protocol.Send01());
                Assert.Equal(CultureStrings.AnswerNotRecived, exception.Message);
            }
            finally
            {
                // Disconnect runs before StopLine so the driver lets go of the port before socat
                // removes the link.
                protocol.Disconnect();
                Scale.StopLine(line);
            }
        }
    }
}
