/*
 * Implements the serial framing of the scale protocol: it builds request packets, writes them to a
 * COM port and parses each reply into a Packet. A request frame is EOT, STX, the command number as
 * two ASCII decimal digits, optional extended data, then ETX. A reply is either a lone ACK or NAK
 * byte, or a frame starting with STX and ending with ETX. Connect must succeed before any Send
 * method. Each Send writes its request, collects reply bytes until the port stops returning them,
 * then acknowledges with EOT.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QuaneRen.Devices.IO;
using QuaneRen.Devices.IO.COMPort;
using QuaneRen.Globals;

namespace QuaneRen.Devices.Scales.MettlerToledo
{
    internal class MettlerToledoL2ScaProtocol
    {
        /// <summary>
        /// Control bytes used for framing and handshaking.
        /// </summary>
        public class Symbol
        {
            public static byte Stx = 0x02;
            public static byte Etx = 0x03;
            public static byte Eot = 0x04;
            public static byte Enq = 0x05;
            public static byte Ack = 0x06;
            public static byte Esc = 0x1B;
            public static byte Nak = 0x15;
        }

        /// <summary>
        /// Values go on the wire as decimal text: Info (8) is sent as "08" and RemoveArt (0x51 =
        /// 81) as "81". Ack and Nak only mark single-byte replies.
        /// </summary>
        public enum Command : byte
        {
            Command01 = 0x01,
            Info = 0x08,
            RemoveArt = 0x51,
            ResetVersionsnr = 0x14,
            Command10 = 0x0A,
            Command11 = 0x0B,
            Command02 = 0x02,
            Ack = 0xFE,
            Nak = 0xFF,
        }

        public class Packet
        {
            private readonly Command _command;
            /// <summary>
            /// Initialized here so the constructors that take no data leave an empty list rather
            /// than null.
            /// </summary>
            private readonly List<byte> _extData = new List<byte>();

            public Packet(Command command, IEnumerable<byte> extData)
            {
                _command = command;
                _extData.AddRange(extData);
            }

            public Packet(Command command)
            {
                _command = command;
            }


            /// <summary>
            /// A one-byte reply must be NAK or ACK. A longer one must begin with STX and end with
            /// ETX, with the command in bytes 1 and 2 and everything before ETX kept as ext data.
            /// Any other shape throws DeviceException.
            /// </summary>
            public Packet(byte[] packetData)
            {
                if (packetData == null || packetData.Length == 0)
                {
                    throw new DeviceException(CultureStrings.CorruptAnswer);
                }
                if (packetData.Length == 1)
                {
                    if (packetData[0] == Symbol.Nak)
                    {
                        _command = Command.Nak;
                        return;
                    }
                    if (packetData[0] == Symbol.Ack)
                    {
                        _command = Command.Ack;
                        return;
                    }
                    throw new DeviceException(CultureStrings.CorruptAnswer);
                }
                // Four bytes is the smallest frame: STX, two command digits and ETX, which gives
                // empty ext data.
                if (packetData.Length < 4)
                {
                    throw new DeviceException(CultureStrings.CorruptAnswer);
                }
                if (packetData[0] != Symbol.Stx || packetData[packetData.Length - 1] != Symbol.Etx)
                {
                    throw new DeviceException(CultureStrings.CorruptAnswer);
                }

                _command = ByteToCommand(packetData[1], packetData[2]);

                for (int i = 3; i < packetData.Length - 1; i++)
                {
                    _extData.Add(packetData[i]);
                }
            }

            public byte[] PacketData
            {
                get
                {
                    // Outgoing frames put EOT before STX, whereas the parsing constructor expects
                    // replies to start directly with STX.
                    var outList = new List<byte> {Symbol.Eot, Symbol.Stx};
                    outList.AddRange(CommandToByte(_command));
                    if (_extData != null && _extData.Count > 0)
                    {
                        outList.AddRange(_extData.ToArray());
                    }
                    outList.Add(Symbol.Etx);
                    return outList.ToArray();
                }
            }

            public byte[] ExtData
            {
                // Returns a copy, so callers can't change the packet's data.
                get { return _extData.ToArray(); }
            }

            public Command Command
            {
                get { return _command; }
            }

            public int ScaleIntToInt32(byte[] scaleInt)
            {
                // If the text isn't numeric, TryParse fails and 0 is returned, so callers can't
                // tell it apart from a real zero.
                string s = Encoding.ASCII.GetString(scaleInt);
                int value;
                int.TryParse(s, out value);
                return value;
            }

            private Command ByteToCommand(byte firstByte, byte secondByte)
            {
                // The two bytes are read as ASCII decimal digits: "02" parses to 2, giving
                // Command02. A value with no enum member is still cast without error.
                string res = Encoding.ASCII.GetString(new[] {firstByte, secondByte});
                byte c;
                if (!byte.TryParse(res, out c))
                {
                    throw new DeviceException(CultureStrings.CorruptAnswer);
                }
                return (Command) c;
            }

            private IEnumerable<byte> CommandToByte(Command command)
            {
                // Pads to two digits: Command01 gives "1", then "01", while Command10 (0x0A) gives
                // "10".
                string strCommand = ((byte) command).ToString(CultureInfo.InvariantCulture);
                if (strCommand.Length == 1)
                {
                    strCommand = "0" + strCommand;
                }
                return Encoding.ASCII.GetBytes(strCommand);
            }
        }

        private Port _port;
        private readonly IComPort _comPort;
        private bool _isOpen;

        public MettlerToledoL2ScaProtocol()
        {
            _comPort = new ComPort();
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        public void Connect(Port port)
        {
            _port = port;
            if (port.Type == PortType.Com)
            {
                var settings = new ComPortSettings
                                   {
                                       baudrate = 9600,
                                       databits = 7,
                                       flowControl = FlowControl.NONE,
                                       parity = Parity.EVEN,
                                       stopbits = StopBits.STOP_1,
                                       timeouts = new SerialTimeouts(0, 0, 500, 0, 0)
                                   };
                // Init is applied before Open, and _isOpen is set only after Open returns. If
                // either call throws, the Send methods keep throwing DeviceNotOpen.
                _comPort.Init(settings);
                _comPort.Open(port.Number);
            }
            else
            {
                // Any port type other than COM is rejected before _isOpen is set.
                throw new DeviceException(CultureStrings.PortTypeCorrupt);
            }

            _isOpen = true;
        }

        public void Disconnect()
        {
            // Only a COM port is closed, but _isOpen is cleared in every case, so later Send calls
            // throw DeviceNotOpen.
            if (_port.Type == PortType.Com)
            {
                _comPort.Close();
            }
            _isOpen = false;
        }


        public Packet Send01()
        {
            // Command 01 carries ESC, six fixed bytes and a closing ESC as ext data.
            var outData = new List<byte> {Symbol.Esc};
            outData.AddRange(new byte[] {0x30, 0x30, 0x30, 0x30, 0x30, 0x30});
            outData.Add(Symbol.Esc);

            return SendCommand(new Packet(Command.Command01, outData.ToArray()));
        }

        public Packet Send08()
        {
            return SendCommand(new Packet(Command.Info));
        }

        public Packet Send20(bool isActive)
        {
            // ESC, followed by 0x31 when isActive is true or 0x30 when it is false.
            return SendCommand(new Packet(Command.ResetVersionsnr, new[] {Symbol.Esc, (byte) (isActive ? 0x31 : 0x30)}));
        }

        public Packet Send81()
        {
            return SendCommand(new Packet(Command.RemoveArt));
        }

        public Packet Send10(Packet packet11)
        {
            // Ext data is ESC plus two groups of four fixed bytes.
            var msg = new List<byte>();
            msg.Add(Symbol.Esc);
            msg.AddRange(new byte[] {0x30, 0x30, 0x30, 0x30});
            msg.AddRange(new byte[] {0x30, 0x30, 0x30, 0x30});
            return SendCommand(new Packet(Command.Command10, msg.ToArray()));
        }

        public Packet SendEnq()
        {
            if (!IsOpen)
            {
                throw new DeviceException(CultureStrings.DeviceNotOpen);
            }
            // ENQ is sent as a bare EOT, ENQ pair rather than a framed packet, and its reply is
            // read the same way as for framed commands.
            _comPort.Write(new[] {Symbol.Eot, Symbol.Enq});
            return ReadAnswer();
        }

        private Packet SendCommand(Packet packet)
        {
            if (!IsOpen)
            {
                throw new DeviceException(CultureStrings.DeviceNotOpen);
            }
            _comPort.Write(packet.PacketData);
            return ReadAnswer();
        }

        private Packet ReadAnswer()
        {
            byte readByte = 0;
            var outByteList = new List<byte>();
            // Bytes are collected while Read reports success, so the end of a reply is found when
            // Read returns false, not by looking for ETX.
            while (_comPort.Read(ref readByte))
            {
                outByteList.Add(readByte);
            }
            if (outByteList.Count == 0)
            {
                throw new DeviceException(CultureStrings.AnswerNotRecived);
            }
            // EOT is written after any non-empty reply and before parsing, so a reply that then
            // fails to parse is still acknowledged.
            _comPort.Write(new[] {Symbol.Eot});
            return new Packet(outByteList.ToArray());
        }
    }
}
