using System;
using System.IO;
using System.Windows.Forms;

namespace QuaviNo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application. With -raw the TNC port is a plain serial
        /// monitor; otherwise packets go through the ELP link.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Conversions writes its LiveGraph files into this folder
            Directory.CreateDirectory("DataLog");
            bool tnc = Array.IndexOf(args, "-raw") < 0;
            Application.Run(new MainForm(tnc));
        }
    }
}
