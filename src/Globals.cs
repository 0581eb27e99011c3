/*
 * Keeps the run's shared settings in static fields, such as the password LoginForm stores, and
 * sets the current thread's culture from a locale ID.
 */
using System.Globalization;
using System.Threading;

namespace IPS_UAT
{
    public static class Globals
    {
        public static bool AutoMode = false;
        public static string Password = "";
        public static bool UseFelica = false;
        public static string ComPort = "";

        public static void SetThreadLocale(int localeID)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(localeID);
        }
    }
}
