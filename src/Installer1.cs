using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
// for processes 
using System.Diagnostics;
// for I/O calls
using System.IO;

namespace ValreVo
{

    /// <summary>
    /// RunInstaller makes the installer tool call Install during setup.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        public Installer1()
        {
            InitializeComponent();
        }

        //runs the USB driver installer
        //the parameter "tdir" is the target directory that the software will be installed into

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Process myProcess;
            // The target directory comes from a "tdir" setup parameter; if it is missing,
            // Path.Combine throws and setup fails.
            String tdir = Context.Parameters["tdir"];
            ProcessStartInfo myProcStartInfo = new ProcessStartInfo();
            myProcStartInfo.WorkingDirectory =  Path.Combine(tdir, @"USB_Driver\Jalrilia_MultiLaser");
            // detect processor architecture to know which version of the driver installer to run
            if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "AMD64")
            {
                myProcStartInfo.FileName = "dpinst64.exe";
            }
            else if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") == "IA64")
            {
                myProcStartInfo.FileName = "dpinstIA64.exe";
            }
            else if (System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432") == "AMD64")
            {
                myProcStartInfo.FileName = "dpinst64.exe";
            }
            else
            {
                // Any other value, including a missing variable, falls back to the 32-bit x86
                // installer.
                myProcStartInfo.FileName = "dpinst86.exe";
            }
            try
            {
                // The exit code of the driver installer is not checked; only a failure to start
                // makes setup fail.
                myProcess = Process.Start(myProcStartInfo);
                myProcess.WaitForExit(); // Do not allow continued actions until the driver install completes!!
            }
            catch (Exception ex)
            {
                // The error is rethrown as InstallException so the installer can treat it as a
                // failed install and roll back.
                throw new InstallException(ex.Message);
            }
        }
    }
}
