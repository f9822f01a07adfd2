using PritaNo.Connectors;
using Xunit;

namespace PritaNo.Tests
{
    public class SerialConnectionTests
    {
        [Fact]
        public void FramingMembersReadTheReceivedBytes()
        {
            var connection = new SerialConnection("COM9", 115200);
            byte[] handed = null;
            connection.AddDataReceivedHandler(bytes => handed = bytes);

            connection.Receive(new byte[] { 0x10, 0xFF, 0xFE, 0x07, 0x02 });

            Assert.Equal(new byte[] { 0x10, 0xFF, 0xFE, 0x07, 0x02 }, handed);
            Assert.Equal(5, connection.BufferSize());
            Assert.Equal(1, connection.IndexOfByte(0xFF, 0));
            Assert.Equal(-1, connection.IndexOfByte(0xFF, 2));
            Assert.Equal(-1, connection.IndexOfByte(0x10, 5));
            Assert.Equal(new byte[] { 0x10, 0xFF }, connection.PopBytes(2));
            Assert.Equal(0xFE, connection.ElementAt(0));
            Assert.Equal(3, connection.GetBytesToRead());
        }
    }
}
