// Does the setup host's part (installutil or Windows Installer) for the Installer1 custom action:
// it gives the action its "tdir" parameter, the folder named by the argument, and calls Install.
using System;
using System.Collections;
using System.Configuration.Install;
using ValreVo;

static class Program
{
    static int Main(string[] args)
    {
        Installer1 installer = new Installer1();
        installer.Context = new InstallContext();
        installer.Context.Parameters["tdir"] = args[0];
        try
        {
            installer.Install(new Hashtable());
            return 0;
        }
        catch (InstallException e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }
    }
}
