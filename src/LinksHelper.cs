using System;
using System.IO;
using System.Windows.Forms;

namespace AddCustomizationCustomActions
{
    static class LinksHelper
    {
        const string BrandAndAppFolderSuffix = "\\" + Brand.BRANDFOLDERNAME + "\\" + Brand.APPNAME;
        // Where the setup copies the the link snapshots to be transferred to user folders.
        const string ShortcutFolderSuffix = BrandAndAppFolderSuffix + "\\Shortcuts";
        // Shortcuts.
        const string ShortcutOfDemoDocTemp = "\\Demo Documents Folder Shortcut.lnk.temp";
        /// <summary>
        /// The .temp snapshot is copied under this name, so the delete on uninstall targets the
        /// same path the copy wrote.
        /// </summary>
        const string ShortcutOfDemoDoc = "\\Demo Documents Folder Shortcut.lnk";

        // Copies the link snapshots to be transferred to each user's folder or deletes the user's links(InstOrUninst=="Uninstall").
        public static void CopyOrDeleteShortcutForDemoDocuments(string InstOrUninst)
        {
            // Log Debug
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): InstOrUninst = \"" + InstOrUninst + "\"", Log.LINE_TYPE_INFOR);

            // Folder where the snapshot link files are located.
            var pathSourceTempLink = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): pathSourceTempLink = \"" + pathSourceTempLink + "\"", Log.LINE_TYPE_INFOR);

            // Folder to which the snapshot link files will be copied.
            var pathDestinationLink = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): pathDestinationLink = \"" + pathDestinationLink + "\"", Log.LINE_TYPE_INFOR);

            // Full name of the snapshot link files.
            pathSourceTempLink += ShortcutFolderSuffix + ShortcutOfDemoDocTemp;
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): pathSourceTempLink = \"" + pathSourceTempLink + "\"", Log.LINE_TYPE_INFOR);

            // Fullname of files they will be copied.
            pathDestinationLink += BrandAndAppFolderSuffix + ShortcutOfDemoDoc;
            // Gives Documents + "\" + Brand.BRANDFOLDERNAME + "\" + Brand.APPNAME + "\Demo
            // Documents Folder Shortcut.lnk". Personal is the Documents folder of the user running
            // the setup process, so only that user gets the link.
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): pathDestinationLink = \"" + pathDestinationLink + "\"", Log.LINE_TYPE_INFOR);

            // Install is accepted here too, although the callers shown pass only Commit or
            // Uninstall.
            if (InstOrUninst == AddCustomizations.PHASE_INSTALL || InstOrUninst == AddCustomizations.PHASE_COMMIT)
            {
                // File.Copy without overwrite throws if the link already exists or the destination
                // folder is missing. The error is only logged, and an existing link is kept.
                try
                {
                    // Copies the snapshot link files in the users folder.
                    File.Copy(pathSourceTempLink, pathDestinationLink);
                    Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): Successfully copied file \"" + pathSourceTempLink + "\" to \"" + pathDestinationLink + "\".", Log.LINE_TYPE_INFOR);
                }
                catch (Exception ex)
                {
                    Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): copied file \"" + pathSourceTempLink + "\" to \"" + pathDestinationLink + "\" failed!   Exception: " + ex.Message, Log.LINE_TYPE_ERROR);
                }
            }
            else if (InstOrUninst == AddCustomizations.PHASE_UNINSTALL)
            {
                // File.Delete does not throw for a file that is not there, so a second uninstall
                // still logs success.
                try
                {
                    // Deletes the snapshot link files from the users folder.
                    File.Delete(pathDestinationLink);
                    Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): Successfully deleted file \"" + pathDestinationLink + "\".", Log.LINE_TYPE_INFOR);
                }
                catch (Exception ex)
                {
                    Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): deleted file \"" + pathDestinationLink + "\" failed!   Exception: " + ex.Message, Log.LINE_TYPE_ERROR);
                }
            }
            else
            {
                Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): No operations are planned for the phase '" + InstOrUninst + "'", Log.LINE_TYPE_INFOR);
            }
            // Log Debug
            Log.Write("CopyOrDeleteShortcutForDemoDocuments(...): End.", Log.LINE_TYPE_INFOR);
        }
    }
}
