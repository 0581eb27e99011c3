/*
 * Entry point that runs Form1 as the main window on a single-threaded apartment thread, as Windows
 * Forms requires.
 */
using System;
using System.Windows.Forms;

namespace IPS_UAT
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
