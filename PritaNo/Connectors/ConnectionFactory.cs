/*
 * Creates a connection for a port and baud rate, and lists the ports.
 */
namespace PritaNo.Connectors {
    public interface ConnectionFactory {
        Connection GetConnection(string port, int baudRate);
        string[] GetPortNames();
    }
}
