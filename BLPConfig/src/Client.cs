using System.Net.Sockets;
using System.Text;

namespace BLPConfig
{
    /// <summary>
    /// A syslog datagram: "&lt;PRI&gt;" and then the text, PRI = facility * 8 + severity.
    /// The callers pass the severity first: BLBSP sends (level 1, facility 4) and BLBFP
    /// (sub type 1, message category = the facility), so the arguments are (severity, facility, text).
    /// </summary>
    public class UDPMessage
    {
        private readonly string mstrDatagram;

        public UDPMessage(int pintSeverity, int pintFacility, string pstrText)
        {
            mstrDatagram = "<" + (pintFacility * 8 + pintSeverity) + ">" + pstrText;
        }

        public byte[] ToBytes()
        {
            return Encoding.UTF8.GetBytes(mstrDatagram);
        }

        public override string ToString()
        {
            return mstrDatagram;
        }
    }

    /// <summary>
    /// Sends syslog datagrams over UDP to HostIp:Port.
    /// </summary>
    public class Client
    {
        private readonly UdpClient mudoUdp = new UdpClient();

        public int Port { get; set; }

        public string HostIp { get; set; }

        public void Send(UDPMessage pudoMessage)
        {
            byte[] arrBytes = pudoMessage.ToBytes();
            mudoUdp.Send(arrBytes, arrBytes.Length, HostIp, Port);
        }
    }
}
