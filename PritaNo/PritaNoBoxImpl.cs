/*
 * Drives one box through a Connection. TryToConnect opens the port, registers DataReceived and
 * repeats the identify request until a reply sets the device id. After that, every chunk the
 * connection receives triggers DataReceived on the connection's reading thread. DataReceived
 * resyncs on FF FE, hands each complete frame to ParseFrame and leaves a partial frame in the
 * connection's buffer. ParseFrame updates knobValues, lastButton or deviceId and calls the
 * matching callbacks on that thread. SetLightColors goes the other way, packing a 5 by 3 grid of
 * colours into one 48-byte frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using PritaNo.Connectors;

namespace PritaNo
{
    /// <summary>
    /// A box over a Connection at 115200 baud. Box to host, every frame starts FF FE and a type:
    /// 03 k hi lo (knob k at raw hi*256+lo of 0-1023), 07 b (button b down), 02 (the button last
    /// pressed is up), 01 id NewLine (the reply to identify). Host to box: FE 01 FF asks for the id;
    /// FE 05, 45 channel bytes (knob 0 light 0 R G B ... knob 4 light 2), FF sets the lights.
    /// </summary>
    public class PritaNoBoxImpl : PritaNoBox
    {
        public const int BaudRate = 115200;
        private const int IdentifyTimeoutMillis = 3000;
        private const int IdentifyRetryMillis = 500;
        private static readonly byte[] IdentifyRequest = { 0xFE, 0x01, 0xFF };

        private readonly ConnectionFactory connectionFactory;
        private readonly object parseLock = new object();
        /// <summary>
        /// Set once by an identify reply and never reset, so each instance serves one connection
        /// attempt; ConnectionManager creates a new one for each port.
        /// </summary>
        private readonly ManualResetEventSlim identified = new ManualResetEventSlim(false);
        /// <summary>
        /// Last reported position of knobs 0 to 4, scaled to 0 to 2/3; each stays 0 until the box
        /// reports it.
        /// </summary>
        private readonly float[] knobValues = new float[5];
        private readonly List<Action<int, float>> knobCallbacks = new List<Action<int, float>>();
        private readonly List<Action<int>> buttonDownCallbacks = new List<Action<int>>();
        private readonly List<Action<int>> buttonUpCallbacks = new List<Action<int>>();
        private Connection connection;
        private string port;
        private string deviceId;
        /// <summary>
        /// Index from the last button-down frame, reported again by the next button-up frame, which
        /// carries no index; it is 0 before any press.
        /// </summary>
        private int lastButton;

        public PritaNoBoxImpl(ConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public bool IsConnected()
        {
            // Needs a device id as well as an open port, so a port that opened but never
            // identified counts as not connected.
            return deviceId != null && connection != null && connection.IsOpen();
        }

        public string GetDeviceId()
        {
            return deviceId;
        }

        public string GetPort()
        {
            return port;
        }

        public float GetKnobValue(int knobNumber)
        {
            // A knobNumber outside 0 to 4 throws.
            return knobValues[knobNumber];
        }

        /// <summary>
        /// Opens the port and asks for the box's id every 500 ms until it answers, for 3 s at most.
        /// </summary>
        public bool TryToConnect(string port)
        {
            this.port = port;
            try
            {
                connection = connectionFactory.GetConnection(port, BaudRate);
                // The identify reply ends with this byte; ParseFrame looks for GetNewLine()[0].
                connection.SetNewLine("\n");
                // Registered before Open starts the read thread, so a reply to the first request
                // cannot arrive before its parser is in place.
                connection.AddDataReceivedHandler(DataReceived);
                connection.Open();
                // Sends up to six requests, at waited 0, 500 and so on up to 2500. Wait returns as
                // soon as a reply sets identified, so a box that answers at once needs only one
                // request.
                for (int waited = 0; waited < IdentifyTimeoutMillis && !identified.IsSet; waited += IdentifyRetryMillis)
                {
                    connection.Write(IdentifyRequest, 0, IdentifyRequest.Length);
                    identified.Wait(IdentifyRetryMillis);
                }
            }
            catch (Exception e)
            {
                // A failure to open or write is logged and treated as no reply, so the method
                // returns false instead of throwing.
                Logger.Write("Could not open " + port + ": " + e.Message);
            }
            if (!identified.IsSet)
            {
                // Releases the port of a failed attempt.
                Disconnect();
                return false;
            }
            return true;
        }

        public void Disconnect()
        {
            if (connection == null)
            {
                return;
            }
            // The handler is removed first, so no further bytes are parsed while the port closes.
            connection.RemoveDataReceivedHandler(DataReceived);
            try
            {
                connection.Close();
            }
            catch (Exception e)
            {
                Logger.Write("Error closing " + port + ": " + e.Message);
            }
        }

        /// <summary>
        /// Channels are clamped to 0-255.
        /// </summary>
        public void SetLightColors(Color[,] knobColors)
        {
            // 2 header bytes, plus 5 knobs × 3 lights × 3 channels = 45, plus the FF trailer,
            // makes 48.
            byte[] frame = new byte[48];
            frame[0] = 0xFE;
            frame[1] = 0x05;
            int i = 2;
            for (int knob = 0; knob < 5; knob++)
            {
                for (int light = 0; light < 3; light++)
                {
                    // knobColors must cover [5,3] and hold no nulls; a missing entry throws before
                    // anything is sent.
                    Color color = knobColors[knob, light];
                    frame[i++] = Channel(color.r);
                    frame[i++] = Channel(color.g);
                    frame[i++] = Channel(color.b);
                }
            }
            frame[47] = 0xFF;
            try
            {
                // A write before any connection exists, or after the port closed, is logged here
                // instead of thrown.
                connection.Write(frame, 0, frame.Length);
            }
            catch (Exception e)
            {
                Logger.Write("Error writing lights to " + port + ": " + e.Message);
            }
        }

        private static byte Channel(int value)
        {
            // For example, 300 becomes 255 and -4 becomes 0.
            return (byte)Math.Max(0, Math.Min(value, 255));
        }

        /// <summary>
        /// These callback lists have no lock; their callbacks run on the connection's reading
        /// thread, inside parseLock.
        /// </summary>
        public void AddKnobAdjustmentCallback(Action<int, float> callback)
        {
            knobCallbacks.Add(callback);
        }

        public void RemoveKnobAdjustmentCallback(Action<int, float> callback)
        {
            knobCallbacks.Remove(callback);
        }

        public void AddButtonPressCallback(Action<int> callback)
        {
            buttonDownCallbacks.Add(callback);
        }

        public void RemoveButtonPressCallback(Action<int> callback)
        {
            buttonDownCallbacks.Remove(callback);
        }

        public void AddButtonUpCallback(Action<int> callback)
        {
            buttonUpCallbacks.Add(callback);
        }

        public void RemoveButtonUpCallback(Action<int> callback)
        {
            buttonUpCallbacks.Remove(callback);
        }

        /// <summary>
        /// Takes every whole frame off the connection's buffer; bytes before a frame start are
        /// dropped, and a frame that has not fully arrived waits for the next read.
        /// </summary>
        private void DataReceived(byte[] received)
        {
            lock (parseLock)
            {
                while (true)
                {
                    // The loop works on the connection's whole buffer, which already holds these
                    // bytes plus any partial frame left by the previous call.
                    int start = connection.IndexOfByte(0xFF, 0);
                    if (start < 0)
                    {
                        // With no FF anywhere, no frame can start in the buffer, so everything
                        // buffered is dropped.
                        connection.PopBytes(connection.BufferSize());
                        return;
                    }
                    connection.PopBytes(start);
                    // FF, FE and the type byte must all be present before the frame can be
                    // classified.
                    if (connection.BufferSize() < 3)
                    {
                        return;
                    }
                    if (connection.ElementAt(1) != 0xFE)
                    {
                        // An FF not followed by FE is dropped on its own, so the search resumes at
                        // the next byte. For 12 FF 00 FF FE 07 02, the loop drops 12, then FF,
                        // then 00, and then parses a press of button 2.
                        connection.PopBytes(1);
                        continue;
                    }
                    if (!ParseFrame(connection.ElementAt(2)))
                    {
                        // An incomplete frame stays at the front of the buffer until more bytes
                        // arrive.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the frame at the start of the buffer; false while it is incomplete.
        /// </summary>
        private bool ParseFrame(byte type)
        {
            switch (type)
            {
                case 0x03:
                    // A knob frame is FF FE 03 k hi lo.
                    if (connection.BufferSize() < 6)
                    {
                        return false;
                    }
                    byte[] knob = connection.PopBytes(6);
                    // A knob index of 5 or more is consumed but changes nothing.
                    if (knob[3] < knobValues.Length)
                    {
                        // The knob turns 240 of 360 degrees, so values run from 0 to 2/3.
                        knobValues[knob[3]] = (knob[4] * 256 + knob[5]) / 1023f * 240f / 360f;
                        // Callbacks get the stored scaled value; for example, hi 02 lo 00 is 512
                        // and gives about 0.334.
                        knobCallbacks.ForEach(callback => callback(knob[3], knobValues[knob[3]]));
                    }
                    return true;
                case 0x07:
                    if (connection.BufferSize() < 4)
                    {
                        return false;
                    }
                    // FF FE 07 b: byte 3 is the button index.
                    lastButton = connection.PopBytes(4)[3];
                    buttonDownCallbacks.ForEach(callback => callback(lastButton));
                    return true;
                case 0x02:
                    // A button-up frame is just FF FE 02, and all three bytes are already
                    // buffered.
                    connection.PopBytes(3);
                    buttonUpCallbacks.ForEach(callback => callback(lastButton));
                    return true;
                case 0x01:
                    // Searches from index 3, past FF FE 01, for the first byte of NewLine, which
                    // TryToConnect set to a line feed.
                    int end = connection.IndexOfByte((byte)connection.GetNewLine()[0], 3);
                    if (end < 0)
                    {
                        return false;
                    }
                    // For FF FE 01 A B followed by a line feed, end is 5: six bytes are popped and
                    // the id is the two bytes at 3 and 4, "AB".
                    byte[] reply = connection.PopBytes(end + 1);
                    deviceId = Encoding.ASCII.GetString(reply, 3, end - 3).Trim();
                    // Wakes the wait in TryToConnect.
                    identified.Set();
                    return true;
                default:
                    // For an unknown type only the FF is dropped, so the search restarts from the
                    // byte after it.
                    connection.PopBytes(1);
                    return true;
            }
        }
    }
}
