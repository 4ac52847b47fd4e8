/*
 * Runs the main window's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace DSTARAP
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
