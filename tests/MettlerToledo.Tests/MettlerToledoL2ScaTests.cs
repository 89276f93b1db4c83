/*
 * Runs MettlerToledoL2Sca against Scale over the COM11 line. Each test's answers decide how Scale
 * replies to every record 01. Weights raised by WeightInputed go into a BlockingCollection, and
 * NextWeight takes them with a 5000 ms limit. Dispose closes the driver before disposing Scale,
 * and disposing Scale ends the line.
 */
using System;
using System.Collections.Concurrent;
using QuaneRen.Devices.IO;
using QuaneRen.Devices.Scales.MettlerToledo;
using QuaneRen.Globals.Units;
using ScaleStandIn;
using Xunit;

namespace MettlerToledo.Tests
{
    public class MettlerToledoL2ScaTests : IDisposable
    {
        private const int ComNumber = 11;

        private readonly MettlerToledoL2Sca _driver = new MettlerToledoL2Sca();
        private readonly BlockingCollection<Quantity> _weights = new BlockingCollection<Quantity>();
        private Scale _scale;

        public MettlerToledoL2ScaTests()
        {
            _driver.WeightInputed += (sender, e) => _weights.Add(e.Weight);
        }

        public void Dispose()
        {
            // Skips Close for tests that never opened the driver.
            if (_driver.IsOpened)
            {
                _driver.Close();
            }
            if (_scale != null)
            {
                _scale.Dispose();
            }
        }

        private void Open(params string[] answers)
        {
            // Scale starts the line first, so the COM11 link exists before the driver opens it.
            _scale = new Scale("COM" + ComNumber, answers);
            _driver.Open(new Port(PortType.Com, ComNumber));
        }

        private decimal NextWeight()
        {
            Quantity weight;
            // Fails the test if no weight arrives within 5 s.
            Assert.True(_weights.TryTake(out weight, 5000));
            Assert.Equal(Quantity.QuantityTypes.Weight, weight.Type);
            return weight.Value;
        }

        [Fact]
        public void DescribesTheDevice()
        {
            Assert.Equal("84BC2259-3F68-49f3-A660-90BCC4814F58", _driver.DeviceName);
            Assert.Equal(CultureStrings.L2SCAFriendlyName, _driver.DeviceFriendlyName);
            Assert.Equal(PortType.Com, _driver.DefaultPort.Type);
            Assert.Equal(1, _driver.DefaultPort.Number);
            Assert.True(_driver.IsPortSupported(PortType.Com));
        }

        [Fact]
        public void OpenOnAnotherPortTypeThrows()
        {
            var exception = Assert.Throws<DeviceException>(() => _driver.Open(new Port((PortType) 1, 1)));
            Assert.Equal(CultureStrings.PortTypeCorrupt, exception.Message);
        }

        [Fact]
        public void OpenWeighsEachWeightButZero()
        {
            // The "0" reply raises no event, so the first weight seen is 1250, then 980.
            Open("0", "1250", "980");

            Assert.True(_driver.IsOpened);
            Assert.Equal(1250m, NextWeight());
            Assert.Equal(980m, NextWeight());
        }

        [Fact]
        public void NakIsTriedAgain()
        {
            // After NAK the driver sends record 01 again, and the next answer, 1250, is the one
            // that comes through.
            Open("NAK", "1250");

            Assert.Equal(1250m, NextWeight());
        }

        [Fact]
        public void Record11IsAnsweredWithRecord10()
        {
            Open("11", "1250");

            Assert.Equal(1250m, NextWeight());
            // The driver answers record 11 with record 10: ESC followed by eight zeros, which
            // Scale acknowledges.
            Assert.Contains("\x0004\x000210\x001b00000000\x0003", _scale.Frames);
        }

        [Fact]
        public void CloseStopsWeighingAndOpenWeighsAgain()
        {
            Open("1250");
            Assert.Equal(1250m, NextWeight());

            _driver.Close();
            Quantity weight;
            // Drops weights that were queued before Close, so only readings that come after it
            // count.
            while (_weights.TryTake(out weight))
            {
            }

            Assert.False(_driver.IsOpened);
            // No reading may arrive within 1.5 s while the driver is closed.
            Assert.False(_weights.TryTake(out weight, 1500));
            _driver.Open(new Port(PortType.Com, ComNumber));
            // Scale has no answers left and keeps its last weight, so the reopened driver reads
            // 1250 again.
            Assert.Equal(1250m, NextWeight());
        }
    }
}
