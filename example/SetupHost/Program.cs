// Stands in for the Windows Installer, which is not on this machine: it loads the
// custom actions, hands one phase its CustomActionData and calls that phase.
// Usage: SetupHost <Install|Commit|Rollback|Uninstall> [/Key=Value ...]
using System;
using System.Collections;
using System.Configuration.Install;

namespace SetupHost
{
    static class Program
    {
        /// <summary>
        /// Returns 2 when no phase is named or the name is unknown, and 0 once the phase method
        /// returns; an exception thrown by a phase is not caught here.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: SetupHost <Install|Commit|Rollback|Uninstall> [/Key=Value ...]");
                return 2;
            }

            var installer = new AddCustomizationCustomActions.AddCustomizations();
            // A new InstallContext starts with an empty Parameters dictionary, which the loop
            // below fills before any phase method is called.
            installer.Context = new InstallContext();
            // Starts at 1 because args[0] holds the phase name.
            for (int i = 1; i < args.Length; i++)
            {
                // TrimStart strips every leading slash, and only the first '=' splits, so
                // "/Key=a=b" stores "a=b" under "Key"; an argument with no '=' or with '=' first
                // is skipped.
                string parameter = args[i].TrimStart('/');
                int equals = parameter.IndexOf('=');
                if (equals > 0)
                {
                    installer.Context.Parameters[parameter.Substring(0, equals)] = parameter.Substring(equals + 1);
                }
            }

            // The saved state is a new, empty table on every run, so nothing that one phase stores
            // in it reaches the next.
            var savedState = new Hashtable();
            // The switch compares the phase name to the constants exactly, so case matters.
            switch (args[0])
            {
                case AddCustomizationCustomActions.AddCustomizations.PHASE_INSTALL: installer.Install(savedState); break;
                case AddCustomizationCustomActions.AddCustomizations.PHASE_COMMIT: installer.Commit(savedState); break;
                case AddCustomizationCustomActions.AddCustomizations.PHASE_ROLLBACK: installer.Rollback(savedState); break;
                case AddCustomizationCustomActions.AddCustomizations.PHASE_UNINSTALL: installer.Uninstall(savedState); break;
                default:
                    Console.Error.WriteLine("Unknown phase '" + args[0] + "'.");
                    return 2;
            }
            return 0;
        }
    }
}
