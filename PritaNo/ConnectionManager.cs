/*
 * Keeps one PritaNoBox for each serial port whose box answers with a device id, and passes its
 * knob and button callbacks on as events that carry that id. ScanPorts does the syncing under
 * scanLock. It disconnects boxes whose port has left the factory's list and tries a fresh
 * PritaNoBoxImpl on each port that has no box, keeping only those that identify. The dictionary
 * has its own lock, so lookups from other threads do not wait on a scan, which can take up to
 * about 3 s per port. Raw knob positions are rescaled to percent both in events and in
 * GetKnobValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PritaNo.Connectors;

namespace PritaNo
{
    /// <summary>
    /// Connects a box on every port the factory lists, at start and whenever a
    /// SerialConnectionFactory reports a port change; boxes are keyed by their device id, and a
    /// box whose port is gone is disconnected. Knob values are given from 0 to 100.
    /// </summary>
    public class ConnectionManager : IConnectionManager
    {
        private readonly ConnectionFactory connectionFactory;
        private readonly object scanLock = new object();
        /// <summary>
        /// Keyed by the id the box reported; a later box that reports an id already present
        /// overwrites that entry.
        /// </summary>
        private readonly Dictionary<string, PritaNoBox> boxes = new Dictionary<string, PritaNoBox>();

        public event EventHandler<string> DeviceConnected;
        public event EventHandler<string> DeviceDisconnected;
        public event EventHandler<KnobTurnedArgs> KnobTurned;
        public event EventHandler<ButtonPressedArgs> ButtonDown;
        public event EventHandler<ButtonPressedArgs> ButtonUp;

        public ConnectionManager(ConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
            (connectionFactory as SerialConnectionFactory)?.AddPortListener(ScanPorts);
            ScanPorts();
        }

        public void ScanPorts()
        {
            lock (scanLock)
            {
                string[] ports = connectionFactory.GetPortNames();
                // The query runs over a snapshot list, so Remove can take entries out of the
                // dictionary during the loop.
                foreach (PritaNoBox gone in Boxes().Where(box => !ports.Contains(box.GetPort())).ToList())
                {
                    Remove(gone);
                }
                foreach (string port in ports.Where(port => !Boxes().Any(box => box.GetPort() == port)))
                {
                    // A new box is made for each attempt. One that fails to identify is dropped,
                    // so its port is tried again on the next scan.
                    PritaNoBox box = new PritaNoBoxImpl(connectionFactory);
                    if (box.TryToConnect(port))
                    {
                        Add(box);
                    }
                }
            }
        }

        private List<PritaNoBox> Boxes()
        {
            lock (boxes)
            {
                return boxes.Values.ToList();
            }
        }

        private void Add(PritaNoBox box)
        {
            string id = box.GetDeviceId();
            // The id is captured once here, so every event from this box carries the id it had
            // when it was added.
            box.AddKnobAdjustmentCallback((knob, value) => KnobTurned?.Invoke(this, new KnobTurnedArgs(id, knob, ToPercent(value))));
            box.AddButtonPressCallback(button => ButtonDown?.Invoke(this, new ButtonPressedArgs(id, button)));
            box.AddButtonUpCallback(button => ButtonUp?.Invoke(this, new ButtonPressedArgs(id, button)));
            lock (boxes)
            {
                boxes[id] = box;
            }
            Logger.Write("Box " + id + " connected on " + box.GetPort());
            DeviceConnected?.Invoke(this, id);
        }

        private void Remove(PritaNoBox box)
        {
            // The box leaves the dictionary before its port is closed, so lookups stop finding it
            // before DeviceDisconnected fires.
            string id = box.GetDeviceId();
            lock (boxes)
            {
                boxes.Remove(id);
            }
            box.Disconnect();
            Logger.Write("Box " + id + " disconnected from " + box.GetPort());
            DeviceDisconnected?.Invoke(this, id);
        }

        private static float ToPercent(float boxValue)
        {
            // Box values run from 0 to 2/3, so multiplying by 1.5 and then by 100 gives 0 to 100.
            // Raw 1023 becomes 2/3 and then 100; raw 512 becomes about 0.334 and then about 50.05.
            return boxValue * 360f / 240f * 100f;
        }

        private PritaNoBox Box(string deviceId)
        {
            lock (boxes)
            {
                return boxes.TryGetValue(deviceId, out PritaNoBox box) ? box : null;
            }
        }

        public IList<string> GetAllConnectedIds()
        {
            lock (boxes)
            {
                return boxes.Keys.ToList();
            }
        }

        public bool IsDeviceConnected(string deviceId)
        {
            // An unknown id gives false, GetKnobValue gives 0 for it, and SetLightColors ignores
            // it.
            return Box(deviceId)?.IsConnected() ?? false;
        }

        public void SetLightColors(string deviceId, Color[,] knobColors)
        {
            Box(deviceId)?.SetLightColors(knobColors);
        }

        public float GetKnobValue(string deviceId, int knobIndex)
        {
            PritaNoBox box = Box(deviceId);
            return box == null ? 0 : ToPercent(box.GetKnobValue(knobIndex));
        }

        public void Dispose()
        {
            // Holding scanLock keeps a port-change scan from adding boxes while every current box
            // is removed, each one raising DeviceDisconnected.
            lock (scanLock)
            {
                Boxes().ForEach(Remove);
            }
        }
    }
}
