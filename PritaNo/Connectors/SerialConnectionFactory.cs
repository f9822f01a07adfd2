using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace PritaNo.Connectors {
    public class SerialConnectionFactory : ConnectionFactory {
        private ManagementEventWatcher arrival;
        private ManagementEventWatcher removal;
        private List<Action> portChangeHandlers = new List<Action>();


        /// <summary>
        /// Watching starts in the constructor, so merely creating a factory subscribes to system
        /// device events.
        /// </summary>
        public SerialConnectionFactory() {
            PortListener();
        }


        /// <summary>
        /// The watchers are only stopped when this object is finalized, so notifications keep
        /// coming until garbage collection.
        /// </summary>
        ~SerialConnectionFactory() {
            arrival?.Stop();
            removal?.Stop();
            arrival?.Dispose();
            removal?.Dispose();
        }


        public Connection GetConnection(string port, int baudRate) {
            return new SerialConnection(port, baudRate);
        }


        /// <summary>
        /// Only ports that look like TurnUps are returned, not every serial port.
        /// </summary>
        public string[] GetPortNames() {
            return AutodetectArduinoPorts();
        }


        private void PortListener() {
            try {
                // EventType 2 is device arrival and 3 is removal; any device change, not just a
                // PritaNo, fires the listeners.
                WqlEventQuery arrivalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                WqlEventQuery removalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                
                arrival = new ManagementEventWatcher(arrivalQuery);
                removal = new ManagementEventWatcher(removalQuery);
                
                // These handlers run on a WMI thread, so port listeners are invoked off the
                // caller's thread.
                arrival.EventArrived += delegate(object o, EventArrivedEventArgs args) {
                    NotifyPortListeners();
                };
                
                removal.EventArrived += delegate(object sender, EventArrivedEventArgs args) {
                    NotifyPortListeners();
                };
                
                // If either Start throws, the watchers already built are left as they are and no
                // change events will arrive.
                arrival.Start();
                removal.Start();
            }
            catch (ManagementException) {
                // apparently "On Hewlett-Packard computers, eventtype parameters
                // 1, 2, and 3 throw a ManagementException" unless something
                // else gets this device change event first.  that makes port
                // detection pretty complicated, so we're just gonna skip over
                // TurnUps with some error while registering device change
                // notifications...
            }
        }
        
        /// <summary>
        /// Duplicate handlers are kept and each is called once per registration.
        /// </summary>
        public void AddPortListener(Action handler) {
            lock (portChangeHandlers) {
                portChangeHandlers.Add(handler);
            }
        }
        
        private void NotifyPortListeners() {
            // The handlers are called from a copy of the list, so a listener added meanwhile waits
            // for the next event.
            Action[] handlers;
            lock (portChangeHandlers) {
                handlers = portChangeHandlers.ToArray();
            }
            foreach (Action handler in handlers) {
                handler.Invoke();
            }
        }


        private string[] AutodetectArduinoPorts() {
            // inspired by https://stackoverflow.com/a/6623247
            ManagementScope connectionScope = new ManagementScope();
            
            // i don't think we actually need this, but it was useful enough in
            // the midi connector?
            SelectQuery serialQuery = new SelectQuery("SELECT * FROM Win32_SerialPort");
            
            // This ClassGuid limits the search to Plug and Play entities in the ports device
            // class.
            ManagementObjectSearcher otherSearcher = new ManagementObjectSearcher(
                @"root\CIMV2",
                @"SELECT * FROM Win32_PnPEntity WHERE ClassGuid=""{4d36e978-e325-11ce-bfc1-08002be10318}"""
            );
            
            List<string> portList = new List<string>();

            try {
                foreach (ManagementObject item in otherSearcher.Get()) {
                    // DeviceID and Name are read without null checks, so an entry missing either
                    // property ends the whole scan through the exception path below.
                    string id = item["DeviceID"].ToString();
                    
                    // Only entries whose DeviceID contains one of these two substrings count as
                    // TurnUps; every other serial device is ignored.
                    if (id.Contains("B534") || id.Contains("55D3")) {
                        // this is heinous, right?  but it detects a PritaNo
                        // there's a cool idea where we may not be able to
                        // detect new devices if we're in some bad state, but
                        // i don't think we are <https://stackoverflow.com/q/13964870>
                        Match portMatch = Regex.Match(item["Name"].ToString(), @"COM\d+");
                        // Entries whose Name holds no "COMn" text are skipped, so a matching
                        // device without an assigned port never shows up.
                        if (portMatch.Success) {
                            portList.Add(portMatch.Value);
                        }
                    }
                }
            }
            catch (ManagementException) {
                // i dunno, it's the standard error code for anything from
                // management, right?
            }

            // On a ManagementException this returns whatever ports were collected before the
            // failure, which may be an empty array.
            return portList.ToArray();
        }
    }
}
