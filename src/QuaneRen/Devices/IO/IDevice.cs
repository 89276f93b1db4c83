/*
 * The contract a device driver meets: its names, the port it opens by default, the port types and
 * parameters it supports, and Open and Close on a Port.
 */
namespace QuaneRen.Devices.IO
{
    public interface IDevice
    {
        string DeviceName { get; }
        string DeviceFriendlyName { get; }
        Port DefaultPort { get; }
        PortType[] PortTypes { get; }
        Parameter[] Parameters { get; set; }
        void Open(Port port);
        void Close();
        Parameter[] GetParameters(PortType portType);
        Parameter[] GetDefaultParameters(PortType portType);
        bool IsPortSupported(PortType portType);
    }
}
