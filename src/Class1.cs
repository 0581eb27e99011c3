using System.Globalization;
using System.Threading;

namespace IPS_UAT
{
    public static class Class1
    {
        public static bool SilentVar = false;
        public static string GlobalVar = "";
        public static bool UseFelica = false;
        public static string ComPort = "";

        public static void SetThreadLocale(int localeID)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(localeID);
        }
    }
}
