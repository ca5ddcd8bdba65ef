using System.Net.Sockets;
using System.Text;

namespace Briteria.UserInterface.Services
{
    /// <summary>
    /// Each instance allocates its own 1024-byte buffer and StringBuilder; use one per socket.
    /// </summary>
    public class StateObject
    {
        // Client  socket.
        public Socket workSocket = null;
        // Size of receive buffer.
        public const int BufferSize = 1024;
        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];
        // Received data string.
        public StringBuilder sb = new StringBuilder();
    }
}
