/*
 * Lets a scale driver report readings. WeightInputed gives each handler a WeightInputedEventArgs
 * that exposes the reading as a read-only Quantity.
 */
using System;
using QuaneRen.Globals.Units;

namespace QuaneRen.Devices.Scales
{
    public delegate void WeightInputedEventHandler(object sender, WeightInputedEventArgs e);

    public interface IScaleInput
    {
        /// <summary>
        /// The tests see this raised once for each nonzero weight the scale reports.
        /// </summary>
        event WeightInputedEventHandler WeightInputed;
    }

    public class WeightInputedEventArgs : EventArgs
    {
        private readonly Quantity _weight;

        public WeightInputedEventArgs(Quantity weight)
        {
            _weight = weight;
        }

        public Quantity Weight
        {
            get { return _weight; }
        }
    }
}
