/*
 * Fetches accounting lines from a device over TCP, trying up to a given number of times and
 * returning a one-item "Cannot Connect" list when no attempt succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IPS_UAT
{
    // Reads the accounting data a printer holds: "GET" on the printer's port answers
    // the plain lines of its Accounting.dat, or "Not Found".
    public class KAW
    {
        public const int Port = 9110;

        public List<string> get(IPAddress address, int tries)
        {
            for (int i = 0; i < tries; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        // Each attempt waits at most 3000 ms to connect; a timeout moves on to the
                        // next try, and any exception is swallowed the same way.
                        if (!client.ConnectAsync(address, Port).Wait(3000))
                            continue;
                        NetworkStream stream = client.GetStream();
                        byte[] request = Encoding.ASCII.GetBytes("GET\n");
                        stream.Write(request, 0, request.Length);
                        // Closing the send side marks the end of the request; ReadToEnd then
                        // returns once the peer closes the connection.
                        client.Client.Shutdown(SocketShutdown.Send);
                        StreamReader reader = new StreamReader(stream, Encoding.Default);
                        // Splitting on '\n' alone leaves any '\r' at line ends, and a reply ending
                        // in a newline gives a final empty string.
                        return new List<string>(reader.ReadToEnd().Split('\n'));
                    }
                }
                catch (Exception)
                {
                }
            }
            return new List<string> { "Cannot Connect" };
        }
    }
}
