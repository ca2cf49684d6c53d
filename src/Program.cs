using System;
using System.Windows.Forms;

namespace ValreVo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The connections log through log4net; this sends their messages to the console.
            log4net.Config.BasicConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.Run(new AppForm());
        }
    }
}
