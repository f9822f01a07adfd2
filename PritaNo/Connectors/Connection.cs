using System;

namespace PritaNo.Connectors {
    /// <summary>
    /// A byte-oriented serial link that also exposes its pending input buffer for framing.
    /// </summary>
    public interface Connection {

        string[] GetPortNames();
        int GetReadTimeout();
        void SetReadTimeout(int timeout);
        string GetNewLine();
        void SetNewLine(string newline);
        void Open();
        bool IsOpen();
        void Close();
        void Write(byte[] buffer, int offset, int length);

        // last parameter is an array of received bytes
        void AddDataReceivedHandler(Action<byte[]> callback);
        /// <summary>
        /// Only a handler that was previously added can be removed.
        /// </summary>
        void RemoveDataReceivedHandler(Action<byte[]> callback);
        int GetBytesToRead();
        
        /// <summary>
        /// Returns the readable byte at index index, assuming index is not out
        /// of bounds.
        /// </summary>
        byte ElementAt(int index);
        
        /// <summary>
        /// Returns the number of bytes pending in this connection's input
        /// buffer, which is exactly the number returned by <c>GetBytesToRead</c>.
        /// </summary>
        int BufferSize();
        
        /// <summary>
        /// Returns the index, starting at index startIndex, of byte b in this
        /// connection's input buffer, or else returns -1 if byte b does not
        /// appear in the input buffer after index startIndex.
        /// </summary>
        int IndexOfByte(byte b, int startIndex);
        
        /// <summary>
        /// Removes the first numBytes bytes from this connection's input
        /// buffer, and returns those bytes as a byte array.
        /// </summary>
        byte[] PopBytes(int numBytes);
    }
}
