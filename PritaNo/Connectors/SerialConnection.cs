/*
 * Wraps a SerialPort as a Connection whose incoming bytes are pulled into an in-memory list rather
 * than read from the port by callers. Open starts a background thread that blocks on port reads
 * and passes each chunk to Receive. Receive appends the chunk to the list and then calls every
 * registered handler on that same thread. Handlers then inspect and consume the list through
 * ElementAt, IndexOfByte and PopBytes. The list and the handler set each have their own lock.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace PritaNo.Connectors {
    /// <summary>
    /// A Connection over a serial port. Received bytes collect in this object's own buffer, which
    /// the framing members read; a background loop reads the port, since Mono never raises
    /// SerialPort.DataReceived.
    /// </summary>
    public class SerialConnection : Connection {
        private readonly SerialPort port;
        private readonly List<byte> buffer = new List<byte>();
        private readonly List<Action<byte[]>> handlers = new List<Action<byte[]>>();

        public SerialConnection(string portName, int baudRate) {
            port = new SerialPort(portName, baudRate);
        }

        public string[] GetPortNames() {
            return SerialPort.GetPortNames();
        }

        public int GetReadTimeout() {
            return port.ReadTimeout;
        }

        public void SetReadTimeout(int timeout) {
            port.ReadTimeout = timeout;
        }

        public string GetNewLine() {
            return port.NewLine;
        }

        public void SetNewLine(string newline) {
            port.NewLine = newline;
        }

        public bool IsOpen() {
            return port.IsOpen;
        }

        public void Close() {
            port.Close();
        }

        public void Write(byte[] bytes, int offset, int length) {
            port.Write(bytes, offset, length);
        }

        public void Open() {
            port.Open();
            // The thread is a background thread, so an open port does not keep the process alive.
            // The thread ends once the port closes or a read fails.
            new Thread(ReadLoop) { IsBackground = true, Name = "serial " + port.PortName }.Start();
        }

        public void AddDataReceivedHandler(Action<byte[]> callback) {
            lock (handlers) {
                handlers.Add(callback);
            }
        }

        public void RemoveDataReceivedHandler(Action<byte[]> callback) {
            lock (handlers) {
                handlers.Remove(callback);
            }
        }

        /// <summary>
        /// Counts the local buffer, because the read thread drains the port's own receive queue
        /// into it.
        /// </summary>
        public int GetBytesToRead() {
            return BufferSize();
        }

        public byte ElementAt(int index) {
            lock (buffer) {
                return buffer[index];
            }
        }

        public int BufferSize() {
            lock (buffer) {
                return buffer.Count;
            }
        }

        public int IndexOfByte(byte b, int startIndex) {
            lock (buffer) {
                // A start index at or past the end gives -1 instead of an exception, which lets
                // callers search an empty buffer.
                return startIndex < buffer.Count ? buffer.IndexOf(b, startIndex) : -1;
            }
        }

        public byte[] PopBytes(int numBytes) {
            lock (buffer) {
                // numBytes must not exceed BufferSize; 0 pops nothing and returns an empty array.
                byte[] popped = buffer.GetRange(0, numBytes).ToArray();
                buffer.RemoveRange(0, numBytes);
                return popped;
            }
        }

        private void ReadLoop() {
            byte[] chunk = new byte[256];
            // A timed-out read only loops back to check IsOpen, so after Close the loop ends once
            // the current read returns or fails.
            while (port.IsOpen) {
                int count;
                try {
                    count = port.Read(chunk, 0, chunk.Length);
                }
                catch (TimeoutException) {
                    continue;
                }
                catch (Exception) {
                    // The port went away or was closed.
                    break;
                }
                // Only the bytes actually read are copied, because chunk is reused by the next
                // read.
                byte[] received = new byte[count];
                Array.Copy(chunk, received, count);
                Receive(received);
            }
        }

        /// <summary>
        /// Adds bytes read from the port to the buffer, then hands them to every handler.
        /// </summary>
        internal void Receive(byte[] received) {
            // The bytes go into the buffer before any handler runs, so a handler that reads
            // through PopBytes sees them.
            lock (buffer) {
                buffer.AddRange(received);
            }
            Action<byte[]>[] current;
            // Handlers are copied under the lock and called outside it. A handler may therefore
            // add or remove handlers, and a slow one does not block registration.
            lock (handlers) {
                current = handlers.ToArray();
            }
            foreach (Action<byte[]> handler in current) {
                handler(received);
            }
        }
    }
}
