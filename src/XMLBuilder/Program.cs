/*
 * Runs a progress dialog around a parser built from the first two command-line arguments, both of
 * which must be present.
 */
using System;
using System.Windows.Forms;

namespace XMLBuilder
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new ProgressDialog(new ValnorexParser(args[0], args[1])));
        }
    }
}
