/*
 * Immutable pairing of a port kind with a number. The tests match Port(PortType.Com, 12) with the
 * line path COM12.
 */
namespace QuaneRen.Devices.IO
{
    public enum PortType
    {
        Com
    }

    public class Port
    {
        private readonly PortType _type;
        private readonly int _number;

        public Port(PortType type, int number)
        {
            _type = type;
            _number = number;
        }

        public PortType Type
        {
            get { return _type; }
        }

        public int Number
        {
            get { return _number; }
        }
    }
}
