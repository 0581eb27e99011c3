// Stand-in for Kawpdft.exe, the uploader: sends the file after -u to the IPSserve stand-in
// at the address after -i, under the name after -c ("PUT name", then the file's bytes).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Kawpdft
{
    static class Program
    {
        const int Port = 9110;

        static void Main(string[] args)
        {
            string name = "", file = "", address = "";
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-c")
                    name = args[i + 1];
                else if (args[i] == "-u")
                    file = args[i + 1];
                else if (args[i] == "-i")
                    address = args[i + 1];
            }
            if (!File.Exists(file))
            {
                Console.WriteLine("File not found: " + file);
                return;
            }
            try
            {
                using (TcpClient client = new TcpClient(address, Port))
                {
                    NetworkStream stream = client.GetStream();
                    byte[] header = Encoding.UTF8.GetBytes("PUT " + name + "\n");
                    byte[] body = File.ReadAllBytes(file);
                    stream.Write(header, 0, header.Length);
                    stream.Write(body, 0, body.Length);
                    client.Client.Shutdown(SocketShutdown.Send);
                    string reply = new StreamReader(stream).ReadToEnd().Trim();
                    Console.WriteLine(reply == "OK" ? "Success" : "Upload refused: " + reply);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot connect to " + address + ": " + ex.Message);
            }
        }
    }
}
