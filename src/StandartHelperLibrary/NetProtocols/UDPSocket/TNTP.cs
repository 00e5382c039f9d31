using System;
using System.Net;
using System.Net.Sockets;

namespace StandartHelperLibrary.NetProtocols.UDPSocket
{
    public class TNTP
    {

        /// <summary>
        /// Returns the server's transmit time as local time, or null if DNS, connect, send, receive
        /// or parsing fails.
        /// </summary>
        public static DateTime? GetNetworkTime()
        {
            try
            {
                // The same 48-byte buffer holds the request and is then overwritten by the reply.
                var ntpData = new byte[48];

                //LeapIndicator = 0 (no warning)
                //VersionNum = 3 (IPv4 only)
                //Mode = 3 (Client Mode)
                ntpData[0] = 0x1B;
                var addresses = Dns.GetHostEntry("time.windows.com").AddressList;
                var ipEndPoint = new IPEndPoint(addresses[0], 123);


                using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                socket.Connect(ipEndPoint);

                //Stops code hang if NTP is blocked
                socket.ReceiveTimeout = 3000;

                socket.Send(ntpData);
                // Once the timeout passes, Receive throws and the call returns null.
                socket.Receive(ntpData);
                socket.Close();
                //Offset to get to the "Transmit Timestamp" field (time at which the reply 
                //departed the server for the client, in 64-bit timestamp format."
                ulong intPart = BitConverter.ToUInt32(ntpData, 40);
                //Get the fractional part
                ulong fractPart = BitConverter.ToUInt32(ntpData, 44);

                //Convert From big-endian to little-endian
                ulong transmitSeconds = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                //**UTC** time
                var milliseconds = (transmitSeconds * 1000) + ((fractPart * 1000) / 0x100000000L);
                // The fraction is in units of 2^-32 s, so 0x80000000 adds 500 ms. Seconds count
                // from 1900-01-01 UTC.
                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);
                return (networkDateTime.ToLocalTime());
            } catch { return null; }
        }

        /// <summary>
        /// Reverses the four bytes of the low 32 bits, e.g. 0x11223344 becomes 0x44332211. This is
        /// right only on a little-endian host.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                       ((x & 0x0000ff00) << 8) +
                       ((x & 0x00ff0000) >> 8) +
                       ((x & 0xff000000) >> 24));
        }
    }
}
