// Stand-in for the Mettler Toledo L2 (SCA) scale, a device that is not here: it answers the driver's
// MettlerToledoL2ScaProtocol as the scale does, on the far end of a socat pseudo-terminal pair.
// ScaleStandIn.exe PORT ANSWER...: each ANSWER decides the reply to the next record 01: a weight in
// grams (ACK, then record 02 with that weight on ENQ), NAK, or 11. The last weight then stays.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace ScaleStandIn
{
    public class Scale : IDisposable
    {
        private const char Stx = '\x02', Etx = '\x03', Eot = '\x04', Enq = '\x05', Ack = '\x06', Nak = '\x15', Esc = '\x1b';

        private readonly Queue<string> _answers;
        private readonly List<string> _frames = new List<string>();
        private readonly Process _line;
        private readonly SerialPort _port;
        private readonly Thread _reader;
        private int _weight;

        public Scale(string port, params string[] answers)
        {
            _answers = new Queue<string>(answers);
            _line = StartLine(port);
            _port = new SerialPort(port + ".scale", 9600, Parity.Even, 7, StopBits.One);
            _port.Open();
            _reader = new Thread(Answer) {IsBackground = true};
            _reader.Start();
        }

        public static void Main(string[] args)
        {
            using (new Scale(args[0], args.Skip(1).ToArray()))
            {
                Console.ReadLine();
            }
        }

        /// <summary>The frames received, EOT STX … ETX.</summary>
        public string[] Frames
        {
            get { lock (_frames) return _frames.ToArray(); }
        }

        /// <summary>Starts socat with the links PORT (the driver's end) and PORT.scale.</summary>
        public static Process StartLine(string port)
        {
            Process line = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={0}.scale", port));
            while (!line.HasExited && !(File.Exists(port) && File.Exists(port + ".scale")))
            {
                Thread.Sleep(50);
            }
            return line;
        }

        /// <summary>Ends socat with SIGTERM, so that it removes its links.</summary>
        public static void StopLine(Process line)
        {
            Process.Start("kill", line.Id.ToString()).WaitForExit();
            line.WaitForExit();
        }

        public void Dispose()
        {
            StopLine(_line);
            _reader.Join(); // the line's end stops it; Mono's Close would pull its descriptor from under it
            _port.Close();
        }

        private void Answer()
        {
            var frame = new StringBuilder();
            try
            {
                int read;
                while ((read = _port.ReadByte()) >= 0) // -1 when the line has ended
                {
                    var symbol = (char) read;
                    if (symbol == Eot)
                    {
                        frame.Clear();
                    }
                    frame.Append(symbol);
                    if (symbol == Enq && frame.Length == 2)
                    {
                        _port.Write(string.Format("{0}02{1}0{1}{2:00000}{1}000000{1}000000{3}", Stx, Esc, _weight, Etx));
                    }
                    else if (symbol == Etx)
                    {
                        Receive(frame.ToString());
                    }
                }
            }
            catch (IOException)
            {
                // The line has ended: the scale is disposed.
            }
        }

        private void Receive(string frame)
        {
            lock (_frames) _frames.Add(frame);
            string record = frame.Substring(2, 2);
            if (record == "10")
            {
                _port.Write(Ack.ToString());
            }
            else if (record == "01")
            {
                string answer = _answers.Count > 0 ? _answers.Dequeue() : _weight.ToString();
                if (answer == "NAK")
                {
                    _port.Write(Nak.ToString());
                }
                else if (answer == "11")
                {
                    _port.Write(string.Concat(Stx, "11", Esc, "0", Etx));
                }
                else
                {
                    _weight = int.Parse(answer);
                    _port.Write(Ack.ToString());
                }
            }
        }
    }
}
