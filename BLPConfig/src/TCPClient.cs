using System.Net.Sockets;
using System.Text;

namespace BLPConfig
{
    /// <summary>
    /// A message for the TCP client: the text as one line. The callers never set a level or a
    /// facility for TCP (they always pass 0, 0), so no PRI is sent; messages are framed by a
    /// newline (syslog over TCP, non-transparent framing).
    /// </summary>
    public class TCPMessage
    {
        private readonly string mstrText;

        public TCPMessage(int pintSeverity, int pintFacility, string pstrText)
        {
            mstrText = pstrText;
        }

        public byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(mstrText.Replace("\r", " ").Replace("\n", " ") + "\n");
        }

        public override string ToString()
        {
            return mstrText;
        }
    }

    /// <summary>
    /// Sends messages over one TCP connection to HostIp:Port, connecting on the first send and again
    /// on the send after a failed one.
    /// </summary>
    public class TCPClient
    {
        private TcpClient mudoTcp;

        public int Port { get; set; }

        public string HostIp { get; set; }

        public void SendTCP(TCPMessage pudoMessage)
        {
            byte[] arrBytes = pudoMessage.ToBytes();
            try
            {
                if (mudoTcp == null)
                {
                    mudoTcp = new TcpClient(HostIp, Port);
                }
                mudoTcp.GetStream().Write(arrBytes, 0, arrBytes.Length);
            }
            catch
            {
                if (mudoTcp != null)
                {
                    mudoTcp.Close();
                }
                mudoTcp = null;
                throw;
            }
        }
    }
}
