/*
 * Runs a Form1 window on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace ImgReader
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
