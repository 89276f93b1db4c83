/*
 * Driver error that carries only a message; the tests compare it with CultureStrings texts.
 */
using System;

namespace QuaneRen.Devices.IO
{
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }
}
