// Stand-in for the Felica card reader's driver: the reader is a device and is not rebuilt.
// It reads the serial device as a file, one card serial number a line, on a thread of its own,
// and hands each card to FC_CallBack on the thread that called readerON.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace IPSCardRead
{
    public delegate void Felica_Card(CL_Vars outValue);

    public class CL_Vars
    {
        public int _errNum;
        public string _errMsg = "";
        public string _SerialNumber = "";
        public int _On;
    }

    public static class Read_Card
    {
        public static Felica_Card FC_CallBack;
        private static string portName = "";
        private static FileStream device;
        private static SynchronizationContext caller;

        public static bool IsOpen
        {
            get { return device != null; }
        }

        public static void SetPort(string name)
        {
            portName = name;
        }

        public static bool readerON()
        {
            string path = portName;
            foreach (string name in SerialPort.GetPortNames())
                if (string.Equals(name, portName, StringComparison.OrdinalIgnoreCase))
                    path = name;
            try
            {
                device = new FileStream(path, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                device = null;
                return true;
            }
            caller = SynchronizationContext.Current ?? new SynchronizationContext();
            Thread reader = new Thread(ReadLines);
            reader.IsBackground = true;
            reader.Start(device);
            return false;
        }

        public static void readerOFF()
        {
            FileStream open = device;
            device = null;
            if (open != null)
                open.Close();
        }

        private static void ReadLines(object state)
        {
            FileStream stream = (FileStream)state;
            try
            {
                StreamReader reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null && device == stream)
                {
                    CL_Vars card = new CL_Vars();
                    card._SerialNumber = line.Trim();
                    card._On = 1;
                    caller.Post(delegate
                    {
                        if (device == stream && FC_CallBack != null)
                            FC_CallBack(card);
                    }, null);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
