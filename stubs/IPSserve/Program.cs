// Stand-in for the printer's server, IPSserve.exe: the printer is a device and is not rebuilt.
// Usage: IPSserve ADDRESS [FOLDER]. "PUT name" keeps the bytes that follow as FOLDER/name;
// "GET" answers the plain lines of the Accounting.dat it was sent, or "Not Found".
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IPSserve
{
    static class Program
    {
        const int Port = 9110;

        static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 1 ? args[1] : ".");
            Directory.CreateDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Parse(args[0]), Port);
            listener.Start();
            Console.WriteLine("IPSserve listening on " + args[0] + ":" + Port + ", files in " + folder);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    MemoryStream request = new MemoryStream();
                    stream.CopyTo(request);
                    byte[] bytes = request.ToArray();
                    int end = Array.IndexOf(bytes, (byte)'\n');
                    string command = Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end).Trim();
                    byte[] reply = Encoding.UTF8.GetBytes(Answer(folder, command, bytes, end + 1));
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        static string Answer(string folder, string command, byte[] bytes, int start)
        {
            if (command.StartsWith("PUT "))
            {
                string file = Path.Combine(folder, command.Substring(4).Replace('\\', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (FileStream output = File.Create(file))
                    output.Write(bytes, start, bytes.Length - start);
                Console.WriteLine("Received " + file);
                return "OK\n";
            }
            if (command == "GET")
            {
                string zip = Path.Combine(folder, "Accounting.dat");
                if (!File.Exists(zip))
                    return "Not Found\n";
                string unzipped = Path.Combine(Path.GetTempPath(), "IPSserve" + Guid.NewGuid().ToString("N"));
                POLARZIPLIGHTLib.ZIPLight pzip = new POLARZIPLIGHTLib.ZIPLightClass();
                pzip.ExtractDirectory = unzipped;
                pzip.FilesToProcess = "Accounting.dat";
                pzip.ZipFileName = zip;
                pzip.Password = "ZIP_PASSWORD_PLACEHOLDER";
                pzip.Overwrite = true;
                pzip.Extract();
                string text = File.ReadAllText(Path.Combine(unzipped, "Accounting.dat"), Encoding.Default);
                Directory.Delete(unzipped, true);
                return text;
            }
            return "Unknown command\n";
        }
    }
}
