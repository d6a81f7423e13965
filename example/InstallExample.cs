/*
 * An example host, standing in for the installer tooling (InstallUtil or a setup's custom-action
 * step): it creates the installer class, fills its Context from the setup parameters and calls its
 * handlers. Arguments take InstallUtil's form: /NAME=value for each setup parameter, /u to
 * uninstall. Names and values are passed as given, since Mono's own parser changes values.
 */
using System.Collections;
using System.Configuration.Install;

namespace InstallExample
{
    public class InstallExample
    {
        public static void Main(string[] args)
        {
            AddinSetupCustomAction.AddinSetupCustomAction installer = new AddinSetupCustomAction.AddinSetupCustomAction();
            installer.Context = new InstallContext();
            bool uninstall = false;
            foreach (string arg in args)
            {
                int separator = arg.IndexOf('=');
                if (arg == "/u")
                {
                    uninstall = true;
                }
                else if (arg.StartsWith("/") && separator > 1)
                {
                    installer.Context.Parameters[arg.Substring(1, separator - 1)] = arg.Substring(separator + 1);
                }
            }

            IDictionary state = new Hashtable();
            if (uninstall)
            {
                installer.Uninstall(state);
                return;
            }
            try
            {
                installer.Install(state);
            }
            catch
            {
                installer.Rollback(state);
                throw;
            }
            installer.Commit(state);
        }
    }
}
