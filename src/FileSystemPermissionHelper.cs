/*
 * Grants the built-in Users group full control over one folder during the Install phase. The entry
 * method takes the path from the installer context's CommonAppDataFolder parameter, drops one
 * backslash when the path ends with two, and passes it to the general method. That method reads
 * the folder's access rules, adds two allow rules and writes them back. Every step is written
 * through Log, and a failure is reported in a message box instead of being thrown, so the
 * installer carries on.
 */
using System;
using System.Windows.Forms; // Needed by showing a MessageBox.

namespace AddCustomizationCustomActions
{
    static class FileSystemPermissionHelper
    {
        // CustomActionData parameter key.
        // Parametro dell'area "CustomActionData" di un'azione personalizzata.
        const string KEY_COMMONAPPDATAFOLDER = "CommonAppDataFolder";
        const string NEW_LINE = "\r\n";
        const string PLACEHOLDER_PATH = "<PATH>";
        /// <summary>
        /// The &lt;PATH&gt; placeholder is replaced with the folder that failed when the message
        /// box is built, and NEW_LINE splits the text into two lines.
        /// </summary>
        const string MSG_PERMISS_ASSIGN_FAILED = "Permission assignment for folder '<PATH>' failed!" + NEW_LINE + "That folder should have permission: Users Full control.";

        // Assigns full control permissions to the 'BUILTIN\USERS' user, to the specified directory ('directoryPath').
        public static void SetBuiltinUsersFullControlPermissionToDirectory(string directoryPath)
        {
            // Log Debug
            Log.Write("SetBuiltinUsersFullControlPermissionToDirectory(...): Start...", Log.LINE_TYPE_INFOR);
            // Any exception from reading the rules, building them or writing them back ends in the
            // catch below, so this method never throws to the installer.
            Log.Write("SetBuiltinUsersFullControlPermissionToDirectory(...): directoryPath = \"" + directoryPath + "\"", Log.LINE_TYPE_INFOR);
            try
            {
                // Only the Access section is requested, so the object written back by
                // SetAccessControl carries just the access list and no owner or audit data.
                System.Security.AccessControl.DirectorySecurity folderAccessSecurity = System.IO.Directory.GetAccessControl(directoryPath, System.Security.AccessControl.AccessControlSections.Access);
                var nullSid = new System.Security.Principal.SecurityIdentifier("S-1-0-0");
                // The S-1-0-0 identifier is only passed as the domain argument that this
                // constructor requires; the identifier built from it is the built-in Users group.
                var builtinUsersSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, nullSid);
                // Two rules with the same rights are needed. This one, with ContainerInherit,
                // reaches subfolders, and the next one, with ObjectInherit, reaches files;
                // PropagationFlags.None lets both apply to the folder itself and carry on down the
                // tree.
                var builtinUsersFoldersAccess = new System.Security.AccessControl.FileSystemAccessRule(builtinUsersSid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);
                var builtinUsersFilesAccess = new System.Security.AccessControl.FileSystemAccessRule(builtinUsersSid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, System.Security.AccessControl.AccessControlType.Allow);

                // AddAccessRule adds to the existing entries instead of replacing them, so rights
                // the folder already grants are kept.
                folderAccessSecurity.AddAccessRule(builtinUsersFoldersAccess);
                folderAccessSecurity.AddAccessRule(builtinUsersFilesAccess);

                // Nothing changes on disk before this call; the rules built above exist only in
                // memory until they are written here.
                System.IO.Directory.SetAccessControl(directoryPath, folderAccessSecurity);
                Log.Write("SetBuiltinUsersFullControlPermissionToDirectory(...): Successfully changed permissions of folder '" + directoryPath + "'.", Log.LINE_TYPE_INFOR);
            }
            catch (Exception)
            {
                // In the case of error, a message is shown because at this point,
                // the installation/uninstallation is completed, and it cannot be rollback.
                MessageBox.Show(null, MSG_PERMISS_ASSIGN_FAILED.Replace(PLACEHOLDER_PATH, directoryPath), Brand.TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // The error line is written only after the user closes the message box, because
                // MessageBox.Show blocks until OK is pressed.
                Log.Write("SetBuiltinUsersFullControlPermissionToDirectory(...): Changing permissions of folder '" + directoryPath + "' failed!", Log.LINE_TYPE_ERROR);
            }
            // Log Debug
            Log.Write("SetBuiltinUsersFullControlPermissionToDirectory(...): End.", Log.LINE_TYPE_INFOR);
        }

        // Assigns full control permissions to the 'BUILTIN\USERS' user, to the configured directory ('C:\ProgramData').
        public static void SetBuiltinUsersFullControlPermissionToProgramDataXxxDirectory(System.Configuration.Install.InstallContext Context)
        {
            // Log Debug
            Log.Write("SetBuiltinUsersFullControlPermissionToProgramDataXxxDirectory(...): Start...", Log.LINE_TYPE_INFOR);

            // Extract parameters from Context.Parameters array
            string CommonAppDataFolder = Context.Parameters.ContainsKey(KEY_COMMONAPPDATAFOLDER) ? Context.Parameters[KEY_COMMONAPPDATAFOLDER] : string.Empty;
            // Worked example: the value C:\ProgramData\\ ends with two backslashes, so its last
            // character is dropped, giving C:\ProgramData\. A value shorter than two characters
            // skips this step. An empty value fails inside the try and ends in the message box.
            if (CommonAppDataFolder.Length >= 2 && CommonAppDataFolder.Substring(CommonAppDataFolder.Length - 2, 2) == "\\\\")
            {
                CommonAppDataFolder = CommonAppDataFolder.Substring(0, CommonAppDataFolder.Length - 1);
            }

            // Log Debug
            Log.Write("SetBuiltinUsersFullControlPermissionToProgramDataXxxDirectory(...): Parameter: CommonAppDataFolder = \"" + CommonAppDataFolder + "\"", Log.LINE_TYPE_INFOR);

            // Set permissions to folder "C:\ProgramData"
            SetBuiltinUsersFullControlPermissionToDirectory(CommonAppDataFolder);

            // Log Debug
            Log.Write("SetBuiltinUsersFullControlPermissionToProgramDataXxxDirectory(...): End.", Log.LINE_TYPE_INFOR);
        }
    }
}
