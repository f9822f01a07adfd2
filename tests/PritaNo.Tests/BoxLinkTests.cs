/*
 * Drives ConnectionManager through fake serial ports to check how it finds boxes, parses their
 * byte frames and writes light frames. FedFactory hands out one FedConnection per plugged port
 * name, and the manager's constructor or ScanPorts opens the listed ports. A FedConnection stores
 * every write and answers the identify request with its configured id. Feed pushes box bytes into
 * a SerialConnection buffer, so the real buffer code does the parsing. Each test records the
 * manager's events as strings, in the order they are raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PritaNo.Connectors;
using Xunit;

namespace PritaNo.Tests
{
    /// <summary>
    /// A connection fed the bytes a box sends; its buffer is a SerialConnection's that is never
    /// opened.
    /// </summary>
    class FedConnection : Connection
    {
        /// <summary>
        /// Receive, the peek and pop methods and the data handlers are all delegated to this
        /// object.
        /// </summary>
        private readonly SerialConnection buffer = new SerialConnection("none", 115200);
        /// <summary>
        /// The id sent back for the identify request; null makes a box that never answers.
        /// </summary>
        private readonly string id;
        private bool open;
        /// <summary>
        /// Holds each write's bytes as a separate array, guarded by locking the list itself.
        /// </summary>
        public readonly List<byte[]> Written = new List<byte[]>();

        public FedConnection(string id) { this.id = id; }

        public void Feed(params byte[] bytes) => buffer.Receive(bytes);
        public string[] GetPortNames() => new string[0];
        public int GetReadTimeout() => 0;
        public void SetReadTimeout(int timeout) { }
        public string GetNewLine() => "\n";
        public void SetNewLine(string newline) { }
        public void Open() => open = true;
        public bool IsOpen() => open;
        public void Close() => open = false;

        public void Write(byte[] bytes, int offset, int length)
        {
            // Only the written slice is kept, so asserts see what actually went out rather than
            // the caller's whole array.
            lock (Written) Written.Add(bytes.Skip(offset).Take(length).ToArray());
            // The whole array is compared with the identify request FE 01 FF. The reply FF FE 01,
            // then the id and a newline, is fed straight back as if the box answered at once.
            if (id != null && bytes.SequenceEqual(new byte[] { 0xFE, 0x01, 0xFF }))
            {
                Feed(new byte[] { 0xFF, 0xFE, 0x01 }.Concat(Encoding.ASCII.GetBytes(id + "\n")).ToArray());
            }
        }

        public void AddDataReceivedHandler(Action<byte[]> callback) => buffer.AddDataReceivedHandler(callback);
        public void RemoveDataReceivedHandler(Action<byte[]> callback) => buffer.RemoveDataReceivedHandler(callback);
        public int GetBytesToRead() => buffer.GetBytesToRead();
        public byte ElementAt(int index) => buffer.ElementAt(index);
        public int BufferSize() => buffer.BufferSize();
        public int IndexOfByte(byte b, int startIndex) => buffer.IndexOfByte(b, startIndex);
        public byte[] PopBytes(int numBytes) => buffer.PopBytes(numBytes);
    }

    class FedFactory : ConnectionFactory
    {
        public List<string> Ports = new List<string>();
        public Dictionary<string, FedConnection> Connections = new Dictionary<string, FedConnection>();
        /// <summary>
        /// The dictionary indexer throws for a port that was never plugged; only plugged ports are
        /// listed.
        /// </summary>
        public Connection GetConnection(string port, int baudRate) => Connections[port];
        public string[] GetPortNames() => Ports.ToArray();

        /// <summary>
        /// Adding the port before the manager scans makes it visible. The returned connection lets
        /// the test feed bytes and read what was written.
        /// </summary>
        public FedConnection Plug(string port, string id)
        {
            Ports.Add(port);
            return Connections[port] = new FedConnection(id);
        }
    }

    public class BoxLinkTests
    {
        private readonly FedFactory factory = new FedFactory();
        private readonly List<string> events = new List<string>();

        private ConnectionManager Manager()
        {
            // The constructor already connects any box on the listed ports, before the handlers
            // below are attached, so those connections leave no event.
            var manager = new ConnectionManager(factory);
            manager.DeviceConnected += (s, id) => events.Add("connected " + id);
            manager.DeviceDisconnected += (s, id) => events.Add("disconnected " + id);
            manager.KnobTurned += (s, a) => events.Add($"knob {a.DeviceId} {a.KnobIndex} {a.KnobValue:0.0}");
            manager.ButtonDown += (s, a) => events.Add($"down {a.DeviceId} {a.ButtonIndex}");
            manager.ButtonUp += (s, a) => events.Add($"up {a.DeviceId} {a.ButtonIndex}");
            return manager;
        }

        [Fact]
        public void ABoxOnAListedPortIdentifiesAndConnects()
        {
            factory.Plug("COM3", "BOX-1");
            var manager = Manager();
            // Attached after construction, this handler sees later connections, after the handler
            // added in Manager.
            manager.DeviceConnected += (s, id) => events.Add("late " + id);

            Assert.Equal(new[] { "BOX-1" }, manager.GetAllConnectedIds());
            Assert.True(manager.IsDeviceConnected("BOX-1"));

            factory.Plug("COM4", "BOX-2");
            manager.ScanPorts();
            // BOX-1 connected inside the constructor and is absent. Only BOX-2 from the rescan
            // appears, once per handler, in attach order.
            Assert.Equal(new[] { "connected BOX-2", "late BOX-2" }, events);
        }

        [Fact]
        public void ABoxThatNeverAnswersIsNotConnected()
        {
            FedConnection silent = factory.Plug("COM3", null);
            var manager = Manager();

            Assert.Empty(manager.GetAllConnectedIds());
            Assert.False(silent.IsOpen());
            // A silent box sees at least six writes, after which the manager has closed its port
            // and left it unconnected.
            Assert.True(silent.Written.Count >= 6);
        }

        [Fact]
        public void KnobFramesGiveValuesFrom0To100()
        {
            FedConnection box = factory.Plug("COM3", "BOX-1");
            var manager = Manager();

            // A knob frame is FF FE, type 03, knob index 2, raw value 3, then a closing FF. The
            // test expects raw 3 to read 100 and raw 1 to read about 50.
            box.Feed(0xFF, 0xFE, 0x03, 0x02, 0x03, 0xFF);

            Assert.Equal(new[] { "knob BOX-1 2 100.0" }, events);
            Assert.Equal(100f, manager.GetKnobValue("BOX-1", 2), 3);
            box.Feed(0xFF, 0xFE, 0x03, 0x02, 0x01, 0xFF);
            Assert.Equal(50f, manager.GetKnobValue("BOX-1", 2), 1);
        }

        [Fact]
        public void ButtonFramesGiveDownThenUpOfThatButton()
        {
            FedConnection box = factory.Plug("COM3", "BOX-1");
            Manager();

            // Type 07 with index 4 is a button down. The bare FF FE 02 that follows is taken as
            // the release of button 4.
            box.Feed(0xFF, 0xFE, 0x07, 0x04, 0xFF, 0xFE, 0x02);

            Assert.Equal(new[] { "down BOX-1 4", "up BOX-1 4" }, events);
        }

        [Fact]
        public void SplitFramesAndGarbageBetweenFramesAreParsed()
        {
            FedConnection box = factory.Plug("COM3", "BOX-1");
            Manager();

            // The leading 00 42 are skipped. The knob frame stops midway, so nothing is raised
            // until its remaining bytes arrive.
            box.Feed(0x00, 0x42, 0xFF, 0xFE, 0x03);
            box.Feed(0x01, 0x00);
            Assert.Empty(events);
            // The stray 17 between frames is dropped too, and the button frame completes with the
            // next single byte.
            box.Feed(0x00, 0x13, 0xFF, 0x17, 0xFF, 0xFE, 0x07);
            box.Feed(0x01);

            Assert.Equal(new[] { "knob BOX-1 1 0.0", "down BOX-1 1" }, events);
        }

        [Fact]
        public void LightsAreWrittenAsOneClampedFrame()
        {
            FedConnection box = factory.Plug("COM3", "BOX-1");
            var manager = Manager();
            var colors = new Color[5, 3];
            // Red runs knob*10+light so each slot can be told apart. Green 300 and blue -5 check
            // clamping to 255 and 0.
            for (int knob = 0; knob < 5; knob++)
                for (int light = 0; light < 3; light++)
                    colors[knob, light] = new Color(knob * 10 + light, 300, -5);

            manager.SetLightColors("BOX-1", colors);

            byte[] frame = box.Written.Last();
            // 48 bytes: FE 05, fifteen RGB triples for 5 knobs by 3 lights, and a closing FF.
            Assert.Equal(48, frame.Length);
            // Slots go knob by knob and light by light, so the reds run 0, 1, 2, then 10.
            Assert.Equal(new byte[] { 0xFE, 0x05, 0, 255, 0, 1, 255, 0, 2, 255, 0, 10, 255, 0 }, frame.Take(14));
            // The last triple is knob 4, light 2, with red 4*10+2 = 42, followed by the FF.
            Assert.Equal(new byte[] { 42, 255, 0, 0xFF }, frame.Skip(44));
        }

        [Fact]
        public void APortThatVanishesDisconnectsItsBox()
        {
            FedConnection box = factory.Plug("COM3", "BOX-1");
            var manager = Manager();

            // The port disappears from the listing while its connection object remains.
            factory.Ports.Clear();
            manager.ScanPorts();

            Assert.Equal(new[] { "disconnected BOX-1" }, events);
            Assert.Empty(manager.GetAllConnectedIds());
            Assert.False(box.IsOpen());
        }
    }
}
