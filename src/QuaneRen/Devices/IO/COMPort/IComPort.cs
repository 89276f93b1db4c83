namespace QuaneRen.Devices.IO.COMPort
{
    public interface IComPort
    {
        void Init(ComPortSettings settings);
        /// <summary>
        /// In ComPort, number n opens the port named COMn.
        /// </summary>
        void Open(int number);
        void Close();
        void Write(byte[] data);

        /// <summary>Reads one byte; false when none comes within the read timeout.</summary>
        bool Read(ref byte value);
    }
}
