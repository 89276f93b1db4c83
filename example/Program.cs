using System;
using QuaneRen.Devices.IO;
using QuaneRen.Devices.Scales.MettlerToledo;

namespace Example
{
    // The host's part: Example.exe [COM number] prints each weight the scale reports until Enter.
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var scale = new MettlerToledoL2Sca();
            Console.WriteLine(scale.DeviceFriendlyName);
            scale.WeightInputed += (sender, e) => Console.WriteLine("{0} {1}", e.Weight.Value, e.Weight.Type);
            // Without an argument the driver's DefaultPort is used; an argument that is not a
            // number makes int.Parse throw before any port opens.
            scale.Open(args.Length > 0 ? new Port(PortType.Com, int.Parse(args[0])) : scale.DefaultPort);
            Console.ReadLine();
            scale.Close();
        }
    }
}
