using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;

namespace AddCustomizationCustomActions
{
    /// <summary>
    /// RunInstaller(true) lets the installer tooling find and create this class, so the overrides
    /// below run as setup custom actions.
    /// </summary>
    [RunInstaller(true)]
    public class AddCustomizations : System.Configuration.Install.Installer
    {
        // Setup phase names
        public const string PLACEHOLDER_PHASE = "<PHASE>";
        /// <summary>
        /// UDCDataHelper and LinksHelper compare the phase against these constants to choose their
        /// work, so both sides must use the same constants.
        /// </summary>
        public const string PHASE_INSTALL = "Install";
        public const string PHASE_COMMIT = "Commit";
        public const string PHASE_ROLLBACK = "Rollback";
        public const string PHASE_UNINSTALL = "Uninstall";

        public AddCustomizations()
        {
        }

        // To enable or not the log and debug methods. Always returns TRUE.
        // Enabled if the "UserProfileFolder\Documents\WarpTuning_SetupCustomActions_Log.config" file exists.
        // Disabled if the "UserProfileFolder\Documents\WarpTuning_SetupCustomActions_Log.config" file NOT exists.
        // This methods must have the name of the called phase, which is used in the main header of the log and debug.
        bool ManagePossibleLogAndDebug(string phaseName)
        {
            Log.Initialize(phaseName);
            return true;
        }

        // Installer Class overrides begin
        public override void Install(IDictionary savedState)
        {
            // The base call comes first so that nested installers finish before the custom work
            // below.
            base.Install(savedState);

            // Manage Logging and debugging
            if (ManagePossibleLogAndDebug(PHASE_INSTALL))
            {
                // Context.Parameters holds the CustomActionData key/value pairs passed in by the
                // setup.
                FileSystemPermissionHelper.SetBuiltinUsersFullControlPermissionToProgramDataXxxDirectory(Context);
            }

        }
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);

            // Manage Logging and debugging
            if (ManagePossibleLogAndDebug(PHASE_COMMIT))
            {
                UDCDataHelper.ManageUDCData(Context, PHASE_COMMIT);
            }
        }

        /// <summary>
        /// Rollback only writes the log header. Nothing done by Install is undone here.
        /// </summary>
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);

            // Manage Logging and debugging
            ManagePossibleLogAndDebug(PHASE_ROLLBACK);
        }
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            // Manage Logging and debugging
            if (ManagePossibleLogAndDebug(PHASE_UNINSTALL))
            {
                UDCDataHelper.ManageUDCData(Context, PHASE_UNINSTALL);
            }

        }
        // Installer Class overrides end

        static void Main()
        {
        }
    }
}
