/*
 * Wraps System.IO.Ports.SerialPort behind IComPort. Init stores the settings, and Open builds the
 * port named "COM" plus the number from them and opens it. Write, Read and Close then act on that
 * port, so Init must come before Open, and Open before the rest. The _inUse lock keeps Close from
 * running while a Write or Read holds the port.
 */
using System;
using Ports = System.IO.Ports;

namespace QuaneRen.Devices.IO.COMPort
{
    public class ComPort : IComPort
    {
        private ComPortSettings _settings;
        private Ports.SerialPort _port;

        // Mono's SerialPort closes its descriptor even while another thread reads or writes it,
        // which then reaches whatever file takes that number: Close waits for them.
        private readonly object _inUse = new object();

        public void Init(ComPortSettings settings)
        {
            _settings = settings;
        }

        public void Open(int number)
        {
            // The enum casts depend on each settings member having its System.IO.Ports value. A
            // read constant of 0 gives InfiniteTimeout, so ReadByte waits for a byte; 500 makes
            // ReadByte throw TimeoutException after 500 ms.
            _port = new Ports.SerialPort("COM" + number, _settings.baudrate, (Ports.Parity) _settings.parity,
                                         _settings.databits, (Ports.StopBits) _settings.stopbits)
                        {
                            Handshake = (Ports.Handshake) _settings.flowControl,
                            ReadTimeout = _settings.timeouts.ReadTotalTimeoutConstant == 0
                                              ? Ports.SerialPort.InfiniteTimeout
                                              : _settings.timeouts.ReadTotalTimeoutConstant
                        };
            _port.Open();
        }

        public void Close()
        {
            lock (_inUse)
            {
                _port.Close();
            }
        }

        public void Write(byte[] data)
        {
            lock (_inUse)
            {
                _port.Write(data, 0, data.Length);
            }
        }

        public bool Read(ref byte value)
        {
            try
            {
                // The lock stays held while ReadByte blocks, so Close waits until the read returns
                // with a byte or times out.
                lock (_inUse)
                {
                    value = (byte) _port.ReadByte();
                    return true;
                }
            }
            catch (TimeoutException)
            {
                // On timeout, value keeps whatever the caller passed in.
                return false;
            }
        }
    }
}
