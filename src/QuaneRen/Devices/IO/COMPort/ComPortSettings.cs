namespace QuaneRen.Devices.IO.COMPort
{
    // Each member has the value of its System.IO.Ports twin.
    public enum FlowControl
    {
        NONE = 0
    }

    public enum Parity
    {
        EVEN = 2
    }

    public enum StopBits
    {
        STOP_1 = 1
    }

    /// <summary>
    /// Win32 COMMTIMEOUTS in milliseconds, 0 for no limit. SerialPort keeps only the read total
    /// constant; its other timeouts have no limit.
    /// </summary>
    public class SerialTimeouts
    {
        /// <summary>
        /// 0 means no limit: ComPort.Open turns it into SerialPort.InfiniteTimeout.
        /// </summary>
        public readonly int ReadTotalTimeoutConstant;

        public SerialTimeouts(int readInterval, int readTotalMultiplier, int readTotalConstant,
                              int writeTotalMultiplier, int writeTotalConstant)
        {
            ReadTotalTimeoutConstant = readTotalConstant;
        }
    }

    /// <summary>
    /// ComPort.Open passes these values to SerialPort unchecked, and timeouts must not be null by
    /// then.
    /// </summary>
    public class ComPortSettings
    {
        public int baudrate;
        public int databits;
        public FlowControl flowControl;
        public Parity parity;
        public StopBits stopbits;
        public SerialTimeouts timeouts;
    }
}
