/*
 * Polls a scale over a COM port on a background thread and raises WeightInputed with each nonzero
 * weight it reads. Open connects the protocol object and starts ThreadFunction. Close disconnects
 * the port, then aborts and joins the thread. Every 100 ms the loop sends command 01. Depending on
 * the answer, it either fetches a weight with ENQ or answers a command 11 with command 10, then
 * polls again. The device exposes no parameters and supports only COM ports.
 */
using System;
using System.Threading;
using QuaneRen.Devices.IO;
using QuaneRen.Devices.IO.COMPort;
using QuaneRen.Devices.Scales;
using QuaneRen.Globals;
using QuaneRen.Globals.Units;

namespace QuaneRen.Devices.Scales.MettlerToledo
{
    public class MettlerToledoL2Sca : IScaleInput, IDevice
    {
        /// <summary>
        /// Shared between the caller's thread (Open and Close) and the polling thread; the loop
        /// locks on it for each exchange.
        /// </summary>
        private readonly MettlerToledoL2ScaProtocol _scale = new MettlerToledoL2ScaProtocol();
        private Thread _scaleThread;
        private bool _isOpen;

        #region IScaleInput Members

        public event WeightInputedEventHandler WeightInputed;

        #endregion

        #region IDevice Members

        public string DeviceName
        {
            get { return "84BC2259-3F68-49f3-A660-90BCC4814F58"; }
        }

        public string DeviceFriendlyName
        {
            get { return CultureStrings.L2SCAFriendlyName; }
        }

        public Port DefaultPort
        {
            get { return new Port(PortType.Com, 1); }
        }

        public PortType[] PortTypes
        {
            get { return new PortType[] {PortType.Com}; }
        }

        public Parameter[] Parameters
        {
            // There are no configurable parameters: the getter returns an empty array and the
            // setter discards any value. GetParameters and GetDefaultParameters therefore also
            // return empty arrays.
            get { return new Parameter[] {}; }
            set { }
        }

        public void Open(Port port)
        {
            // Reopening first closes the existing port and stops the running thread, so at most
            // one polling thread runs per instance.
            if (_scaleThread != null)
            {
                Close();
            }
            // The port must be connected before the thread starts, because protocol calls on an
            // unopened connection throw DeviceException.
            _scale.Connect(port);
            _scaleThread = new Thread(ThreadFunction) {IsBackground = true};
            _scaleThread.Start();
            _isOpen = true;
        }

        public void Close()
        {
            // The port is closed before the thread is stopped. A poll in progress at that moment
            // may fail with DeviceException, which the loop swallows.
            _scale.Disconnect();
            if (_scaleThread != null )
            {
                if (_scaleThread.IsAlive)
                {
                    _scaleThread.Abort();
                    // Join waits until the aborted thread has left ThreadFunction, so once Close
                    // returns no further WeightInputed events come from that thread.
                    _scaleThread.Join();
                }
                _scaleThread = null;
            }
            _isOpen = false;
        }

        public Parameter[] GetParameters(PortType portType)
        {
            return Parameters;
        }

        public Parameter[] GetDefaultParameters(PortType portType)
        {
            return GetParameters(portType);
        }

        public bool IsPortSupported(PortType portType)
        {
            // Linear scan of PortTypes, which holds only Com, so only Com returns true.
            foreach (PortType type in PortTypes)
            {
                if (type == portType)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        public bool IsOpened
        {
            get { return _isOpen; }
        }

        /// <summary>
        /// Called from ThreadFunction, so handlers run on the polling thread, not on the thread
        /// that called Open.
        /// </summary>
        protected void OnWeightInputed(Quantity weight)
        {
            var e = new WeightInputedEventArgs(weight);
            if (WeightInputed != null)
            {
                WeightInputed(this, e);
            }
        }

        /// <summary>
        /// Runs until aborted or until an exception other than DeviceException escapes the inner
        /// block; that exception is logged and ends polling.
        /// </summary>
        protected void ThreadFunction()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        // Stays 0 unless a full weight answer is parsed. Since 0 is never
                        // reported, a failed parse and a zero reading both raise no event.
                        uint weight = 0;

                        // Held across the request and its follow-up ENQ or command 10, so each
                        // exchange stays together.
                        lock(_scale)
                        {
                            MettlerToledoL2ScaProtocol.Packet packet = _scale.Send01();
                            if (packet.Command == MettlerToledoL2ScaProtocol.Command.Nak)
                            {
                                // continue still passes through the finally block, so a NAK is
                                // retried only after the 100 ms pause.
                                continue;
                            }
                            if (packet.Command == MettlerToledoL2ScaProtocol.Command.Ack)
                            {
                                packet = _scale.SendEnq();
                                if (packet.Command == MettlerToledoL2ScaProtocol.Command.Command02)
                                {
                                    // The weight comes from ext data bytes 3 to 7, so shorter
                                    // answers are skipped.
                                    if (packet.ExtData.Length < 8)
                                    {
                                        continue;
                                    }
                                    // The five bytes are parsed as ASCII decimal text; for example
                                    // "01250" gives 1250. Non-digit text gives 0 and is dropped
                                    // below.
                                    weight = (uint) packet.ScaleIntToInt32(new[]
                                    {packet.ExtData[3], packet.ExtData[4], packet.ExtData[5], packet.ExtData[6], packet.ExtData[7]});
                                }
                            }
                            else if (packet.Command == MettlerToledoL2ScaProtocol.Command.Command11)
                            {
                                // A command 11 from the scale is answered with command 10. ENQ is
                                // sent only after an ACK to that, and its reply is discarded, so
                                // this round yields no weight.
                                packet = _scale.Send10(packet);
                                if (packet.Command != MettlerToledoL2ScaProtocol.Command.Ack)
                                {
                                    continue;
                                }
                                _scale.SendEnq();
                            }
                        }

                        if (weight != 0)
                        {
                            OnWeightInputed(new Quantity(weight, Quantity.QuantityTypes.Weight));
                        }
                    }
                    catch (DeviceException)
                    {

                    }
                    finally
                    {
                        // The 100 ms pause follows every round, whether it succeeded, was skipped
                        // or threw DeviceException.
                        Thread.Sleep(100);
                    }
                }
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception exp)
            {
                // Any other exception is logged and the loop ends.
                Log.Write(exp, this);
            }
        }
    }
}
