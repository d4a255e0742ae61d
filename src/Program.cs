/*
 * Starts the WinForms message loop with the main window on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace MarkManager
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
