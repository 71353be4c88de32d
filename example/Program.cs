// Does the host's part that installutil or a setup project's Install custom action does: hands
// the name=value arguments to the installer as its context and calls Install.
using System;
using System.Collections;
using System.Configuration.Install;
using Restart.Installer.CustomActions;

class Program
{
    static int Main(string[] args)
    {
        try
        {
            new ModifyConfigFile { Context = new InstallContext(null, args) }.Install(new Hashtable());
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        Console.WriteLine("Config updated.");
        return 0;
    }
}
