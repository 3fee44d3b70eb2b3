/*
 * Moves and deletes data under the common application-data folder during the Commit and Uninstall
 * phases. ManageUDCData checks the phase, reads the AppVersion and UDCDataArchiveName parameters,
 * sets the shared MessageTitle and hands off to a commit or an uninstall wrapper; both wrappers
 * call ManageCommitOrUninstallAction. That method moves archive-named files other than the setup's
 * own into a timestamped backup folder. On commit it then deletes the Data folder and
 * InstalledDataInfo.dat unless the name stored in that file matches the setup's archive name; on
 * uninstall it deletes them unconditionally. Failures are gathered as text and shown in a box only
 * on commit.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms; // Needed by showing a MessageBox.

namespace AddCustomizationCustomActions
{
    static class UDCDataHelper
    {
        // Exception messages placeholders: structural elements.
        const string PLACEHOLDER_PHASE = "<Phase>";
        const string PLACEHOLDER_PROGRAMDATA = "<ProgramData>";
        /// <summary>
        /// The &lt;Phase&gt; placeholder is filled with the rejected phase name before this text
        /// becomes an InstallException. Both ManageUDCData and ManageCommitOrUninstallAction throw
        /// it.
        /// </summary>
        const string EXCEPTION_INVALID_SETUP_PHASE = "The setup phase '<Phase>' is invalid!";

        // CustomActionData parameter keys.
        // Parametri della CustomActionData.
        const string KEY_APPLICATIONVERSION = "AppVersion";
        /// <summary>
        /// This value is compared, in lowercase, with file names in the Archives folder stripped of
        /// their extension, and with the name read from InstalledDataInfo.dat. Only a value given
        /// without an extension can therefore match an archive file.
        /// </summary>
        const string KEY_UDCDATAARCHIVENAME = "UDCDataArchiveName";

        // --------- Costanti e variabili degli archivi con versione e data/ora ---------
        const string DATETIMEFORMAT = "yyyy-MM-dd_HH-mm-ss";
        // Path UDC Data locali all'applicazione.
        const string UDCDATA_ONLY_FOLDER_DATA = @"\Data";
        /// <summary>
        /// The SUFFIX_ paths begin with a backslash so they can be appended directly to the common
        /// application-data folder. They all live under one brand/app folder.
        /// </summary>
        const string UDCDATA_SUFFIX_FOLDER = @"\" + Brand.BRANDFOLDERNAME + "\\" + Brand.APPNAME;
        /// <summary>
        /// The Archives folder holds the setup archives. Older ones are moved to a sibling folder
        /// named Archives_ followed by a DATETIMEFORMAT timestamp.
        /// </summary>
        const string UDCDATA_SUFFIX_FOLDER_ARCHIVE = UDCDATA_SUFFIX_FOLDER + "\\Archives";
        const string UDCDATA_SUFFIX_FOLDER_DATA = UDCDATA_SUFFIX_FOLDER + UDCDATA_ONLY_FOLDER_DATA;
        /// <summary>
        /// The ONLY_ constants are relative to the brand/app folder itself, while the SUFFIX_ ones
        /// are relative to the application-data root. DeleteUDCDataInUse appends the ONLY_ form
        /// because it receives the brand/app folder, so both routes reach the same
        /// InstalledDataInfo.dat.
        /// </summary>
        const string UDCDATA_ONLY_FILEINFO = @"\InstalledDataInfo.dat";
        const string UDCDATA_SUFFIX_FILEINFO = UDCDATA_SUFFIX_FOLDER + UDCDATA_ONLY_FILEINFO;
        /// <summary>
        /// This prefix is put in front of the bytes read from InstalledDataInfo.dat and stripped
        /// from the archive name in ManageUDCData. Both sides of the commit comparison carry it.
        /// </summary>
        const string UDCDATA_FILENAME_PREFIX = Brand.APPNAME_LOWERCASE + "_data_";
        const string UDCDATA_FILENAME_PATTERN = UDCDATA_FILENAME_PREFIX + "????-??-??_??-??";
        /// <summary>
        /// The regex accepts the prefix in any letter case, then a four-two-two digit date, an
        /// underscore, two two-digit groups, one separating character, and 7z or xml. It is
        /// anchored only at the end.
        /// </summary>
        const string UDCDATA_FILENAME_REGEXPATTERN = @"[wW][aA][rR][pP][tT][uU][nN][iI][nN][gG]_[dD][aA][tT][aA]_[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]_[0-9][0-9]-[0-9][0-9].((7[zZ])|([xX][mM][lL]))$"; // Formato dell'archivio: warptuning_data_9999-99-99_99-99
        /// <summary>
        /// This prefix marks a failed read in GetInstalledUDCDataNameWithVersion. The commit branch
        /// tests the start of the result for it. That Substring cannot run past the end, because
        /// every non-empty result is either this prefix plus a message or the longer archive prefix
        /// plus the decoded bytes.
        /// </summary>
        const string PREFIX_RESULT_ERROR = "EXCEPTION: ";

        // ------------ Messages part ------------
        const string MESSAGEBOX_TITLE_PREFIX = Brand.TITLE;
        /// <summary>
        /// ManageCommitOrUninstallAction joins the four MsgBox lines, Folder, ToMove, ToDelete and
        /// the copy hint into one of three message layouts.
        /// </summary>
        const string MsgBoxL1 = "Some folders and/or files have not been moved or deleted.";
        const string MsgBoxL2 = "Before you run the application or ";
        const string MsgBoxL3 = "    before the next installation, ";
        const string MsgBoxL4 = "    remember to move or delete the following elements: ";
        const string Folder = "In the folder: ";
        const string ToMove = "Move elsewhere: ";
        const string ToDelete = "Delete: ";
        const string NotMovedOrDeletedMessageSuffix = @"You can copy the text of this message by pressing [Ctrl] + [C].";

        // ---------------------------------
        static string MessageTitle = string.Empty;

        // Checks if a folder is empty or if it cannot check, based on from 'ifExceptionReturnTrue'.
        static bool IsDirectoryEmpty(string path, bool ifExceptionReturnTrue)
        {
            // Each enumeration stops after its first entry, so a large folder costs at most one
            // item per kind instead of a full listing. The folder counts as empty only when both
            // counts stay zero.
            try
            {
                // Building the DirectoryInfo succeeds even for a missing folder. In that case the
                // enumeration throws, and the flag decides the answer.
                var dirInfo = new DirectoryInfo(path);
                int subDirsCount = 0;
                foreach (DirectoryInfo subDirInfo in dirInfo.EnumerateDirectories())
                {
                    subDirsCount++;
                    break;
                }
                int filesCount = 0;
                foreach (FileInfo fileInfo in dirInfo.EnumerateFiles())
                {
                    filesCount++;
                    break;
                }
                return (subDirsCount + filesCount == 0);
            }
            catch (Exception)
            {
                // The caller chooses what an unreadable folder counts as.
                // ManageCommitOrUninstallAction passes false, so a backup folder it cannot inspect
                // is kept rather than deleted.
                return ifExceptionReturnTrue;
            }
        }

        /// <summary>
        /// This separates archive files from any other files in the Archives folder. A regex
        /// exception is logged and treated as no match, so that file is left where it is.
        /// </summary>
        static bool FileNameHasArchiveNameFormat(string fileName)
        {
            // Log debug
            Log.Write("FileNameHasArchiveNameFormat(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("FileNameHasArchiveNameFormat(...): ... fileName = \"" + fileName + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            bool result;
            try
            {
                // The caller passes the name already in lowercase, but the pattern accepts either
                // case anyway.
                result = Regex.IsMatch(fileName, UDCDATA_FILENAME_REGEXPATTERN);
            }
            catch (Exception ex)
            {
                // Log debug
                Log.Write("FileNameHasArchiveNameFormat(...): ... Exception: " + ex.Message, Log.LINE_TYPE_INFOR);
                // ---------
                result = false;
            }
            // Log debug
            Log.Write("FileNameHasArchiveNameFormat(...): ... result = " + result.ToString(), Log.LINE_TYPE_INFOR);
            Log.Write("FileNameHasArchiveNameFormat(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
            return result;
        }

        // If exist the InstalledDataInfo.dat file returns this string:
        //   "warptuning_data_" plus the number of version contained in the 'InstalledDataInfo.dat' file.
        // If 'InstalledDataInfo.dat' doesn't exist returns an empty string.
        // If there is an exception returns a string that begins with the static constant 'PREFIX_RESULT_ERROR'.
        static string GetInstalledUDCDataNameWithVersion(string fileName)
        {
            // Log debug
            Log.Write("GetInstalledUDCDataNameWithVersion(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("GetInstalledUDCDataNameWithVersion(...): ... fileName = \"" + fileName + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string result;
            // There are three outcomes. A missing file gives an empty string. A read that does not
            // throw gives the prefix plus the decoded bytes. A failure to open or read gives
            // PREFIX_RESULT_ERROR plus the exception text.
            if (File.Exists(fileName))
            {
                // The buffer size fixes how much of the file becomes the name. With single-byte
                // characters the result is the 16-character prefix followed by 16 decoded
                // characters.
                byte[] buffer = new byte[16];
                FileStream stream = null;
                try
                {
                    stream = File.OpenRead(fileName);
                    // Only this one slice of the file is read; the bytes before it are skipped.
                    stream.Seek(179, SeekOrigin.Begin);
                    stream.Read(buffer, 0, 16);
                    result = UDCDATA_FILENAME_PREFIX + System.Text.Encoding.UTF8.GetString(buffer);
                    // Log debug
                    Log.Write("GetInstalledUDCDataNameWithVersion(...): ... File read successful.", Log.LINE_TYPE_INFOR);
                    // ---------
                }
                catch (Exception ex)
                {
                    result = PREFIX_RESULT_ERROR + ex.Message;
                    // Log debug
                    Log.Write("GetInstalledUDCDataNameWithVersion(...): ... File read failed!   Exception = " + ex.Message, Log.LINE_TYPE_ERROR);
                    // ---------
                }
                finally
                {
                    // The stream is closed in finally, so the file is released even when Seek or
                    // Read throws. DeleteUDCDataInUse may try to delete this same file afterwards.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            else
            {
                // The commit branch reads an empty result as no data in use and leaves the Data
                // folder alone.
                result = string.Empty;
            }
            // Log debug
            Log.Write("GetInstalledUDCDataNameWithVersion(...): ... result = \"" + result + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("GetInstalledUDCDataNameWithVersion(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
            return result;
        }

        // Deletes the programDataFolder\Data folder and the programDataFolder\InstalledDataInfo.dat file.
        static string DeleteUDCDataInUse(string programDataFolder, string notDeleted)
        {

            // Log debug
            Log.Write("DeleteUDCDataInUse(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("DeleteUDCDataInUse(...): ... programDataFolder = \"" + programDataFolder + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("DeleteUDCDataInUse(...): ... notDeleted = \"" + notDeleted + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string udcDataFolder = programDataFolder + UDCDATA_ONLY_FOLDER_DATA;
            // The Data folder is deleted recursively. A missing folder is only logged and is not
            // reported as a failure.
            if (Directory.Exists(udcDataFolder))
            {
                try
                {
                    Directory.Delete(udcDataFolder, true);
                }
                catch (Exception ex)
                {
                    // Worked example: programDataFolder is root\<brand>\<app>, so udcDataFolder is
                    // root\<brand>\<app>\Data. The Replace removes the prefix, and the line added
                    // is a tab, \Data\*.* and a newline.
                    notDeleted += "\t" + udcDataFolder.Replace(programDataFolder, "") + "\\*.*" + Environment.NewLine;
                    // Log debug
                    Log.Write("DeleteUDCDataInUse(...): Deleting folder '" + udcDataFolder + "' failed!   Exception: " + ex.Message, Log.LINE_TYPE_ERROR);
                    // ---------
                }
            }
            else
            {
                // Log debug
                Log.Write("DeleteUDCDataInUse(...): Folder '" + udcDataFolder + "' does not exist.", Log.LINE_TYPE_INFOR);
                // ---------
            }
            // The file deletion runs even when the Data folder could not be deleted, so each
            // failure adds its own line to notDeleted.
            string installedUDCDataInfoFile = programDataFolder + UDCDATA_ONLY_FILEINFO;
            if (File.Exists(installedUDCDataInfoFile))
            {
                try
                {
                    File.Delete(installedUDCDataInfoFile);
                    // Log debug
                    Log.Write("DeleteUDCDataInUse(...): File '" + installedUDCDataInfoFile + "' has been deleted.", Log.LINE_TYPE_INFOR);
                    // ---------
                }
                catch (Exception ex)
                {
                    // The path is made relative in the same way:
                    // root\<brand>\<app>\InstalledDataInfo.dat becomes a tab followed by
                    // \InstalledDataInfo.dat.
                    notDeleted += "\t" + installedUDCDataInfoFile.Replace(programDataFolder, "") + Environment.NewLine;
                    // Log debug
                    Log.Write("DeleteUDCDataInUse(...): File '" + installedUDCDataInfoFile + "' has NOT been deleted!   Exception: " + ex.Message, Log.LINE_TYPE_ERROR);
                    // ---------
                }
            }
            // Log debug
            Log.Write("DeleteUDCDataInUse(...): ... result = \"" + notDeleted + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("DeleteUDCDataInUse(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
            return notDeleted;
        }

        /// <summary>
        /// Returns the warning text, which is empty when every move and delete succeeded.
        /// appVersion is only logged here. The archive move runs before the phase is checked, so an
        /// unknown phase still moves files before the InstallException is thrown.
        /// </summary>
        static string ManageCommitOrUninstallAction(string appVersion, string udcDataArchiveName, string InstOrUninst)
        {
            // These two strings collect one tab-indented line per failed item, written relative to
            // the brand/app folder, and together they choose the message layout at the end.
            string notMovedTempFolder = "";
            string notDeletedTempFile = "";
            // Log debug
            Log.Write("ManageCommitOrUninstallAction(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("ManageCommitOrUninstallAction(...): appVersion = \"" + appVersion + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("ManageCommitOrUninstallAction(...): udcDataArchiveName = \"" + udcDataArchiveName + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("ManageCommitOrUninstallAction(...): InstOrUninst = \"" + InstOrUninst + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string programDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Every reported path is made relative by removing this prefix. The message then shows
            // this folder once, with each item listed below it.
            string programDataFolderUDCDataFolder = programDataFolder + UDCDATA_SUFFIX_FOLDER;
            string programDataFolderUDCDataArchivesFolder = programDataFolder + UDCDATA_SUFFIX_FOLDER_ARCHIVE;

            // Moves "C:\ProgramData\...\<Brand.NAME>\Archives\<udc_data_version>.7z" to:
            // "C:\ProgramData\...\<Brand.NAME>\Archives_yyyy-MM-dd_HH-mm-ss\<udc_data_version>.7z"
            if (Directory.Exists(programDataFolderUDCDataArchivesFolder))
            {
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Folder '" + programDataFolderUDCDataArchivesFolder + "' exists.", Log.LINE_TYPE_INFOR);
                // ---------
                string udcDataArchivesBackupFolder = programDataFolderUDCDataArchivesFolder + "_" + DateTime.Now.ToString(DATETIMEFORMAT);
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): udcDataArchivesBackupFolder = \"" + udcDataArchivesBackupFolder + "\"", Log.LINE_TYPE_INFOR);
                // ---------
                bool backupFolderAvailable;
                // The timestamp has one-second resolution. A second run within the same second
                // reuses the existing folder instead of creating a new one.
                if (Directory.Exists(udcDataArchivesBackupFolder) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(udcDataArchivesBackupFolder);
                        backupFolderAvailable = true;
                        // Log debug
                        Log.Write("ManageCommitOrUninstallAction(...): Backup folder '" + udcDataArchivesBackupFolder + "' created.", Log.LINE_TYPE_INFOR);
                        // ---------
                    }
                    catch (Exception ex)
                    {
                        // When the folder cannot be created, nothing is moved and the whole
                        // Archives folder is reported as not moved.
                        backupFolderAvailable = false;
                        // Log debug
                        Log.Write("ManageCommitOrUninstallAction(...): Cration Backup folder '" + udcDataArchivesBackupFolder + "' failed!   Exception: " + ex.Message, Log.LINE_TYPE_ERROR);
                        // ---------
                    }
                }
                else
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): Backup folder '" + udcDataArchivesBackupFolder + "' already exists.", Log.LINE_TYPE_INFOR);
                    // ---------
                    backupFolderAvailable = true;
                }
                if (backupFolderAvailable)
                {
                    // The DirectoryInfo constructor can throw on a malformed path. The exception
                    // becomes null here, and the else branch below reports it.
                    DirectoryInfo di;
                    try
                    {
                        di = new DirectoryInfo(programDataFolderUDCDataArchivesFolder);
                    }
                    catch (Exception)
                    {
                        di = null;
                    }
                    if (di != null)
                    {
                        // Log debug
                        Log.Write("ManageCommitOrUninstallAction(...): Possible file movement from '" + programDataFolderUDCDataArchivesFolder + "' folder to '" + udcDataArchivesBackupFolder + "' folder...", Log.LINE_TYPE_INFOR);
                        // ---------
                        FileInfo[] files = di.GetFiles();
                        // Each file falls into one of three cases. The setup's own archive, whose
                        // lowercase name without extension equals udcDataArchiveName, stays. A
                        // name matching the archive pattern is moved. Anything else stays.
                        // Example: with archive name N, both N.7z and N.xml stay in Archives.
                        foreach (FileInfo file in files)
                        {
                            // Log debug
                            Log.Write("ManageCommitOrUninstallAction(...): File: '" + file + "'...", Log.LINE_TYPE_INFOR);
                            // ---------
                            string fileName = Path.GetFileName(file.Name).ToLower();
                            if (Path.GetFileNameWithoutExtension(fileName) != udcDataArchiveName.ToLower())
                            {
                                if (FileNameHasArchiveNameFormat(fileName))
                                {
                                    try
                                    {
                                        // MoveTo keeps the file's original name. If a file of that
                                        // name is already in a reused backup folder the move
                                        // throws, and the file is listed as not moved.
                                        file.MoveTo(udcDataArchivesBackupFolder + "\\" + file.Name);
                                        // Log debug
                                        Log.Write("ManageCommitOrUninstallAction(...): ... File moved successfully.", Log.LINE_TYPE_INFOR);
                                        // ---------
                                    }
                                    catch (Exception)
                                    {
                                        // Log debug
                                        Log.Write("ManageCommitOrUninstallAction(...): ... Moving this file failed!", Log.LINE_TYPE_ERROR);
                                        // ---------
                                        notMovedTempFolder += "\t" + file.FullName.Replace(programDataFolderUDCDataFolder, "") + Environment.NewLine;
                                    }
                                }
                                else
                                {
                                    // Log debug
                                    Log.Write("ManageCommitOrUninstallAction(...): ... This is not an archive file, it is not moved...", Log.LINE_TYPE_INFOR);
                                    // ---------
                                }
                            }
                            else
                            {
                                // Log debug
                                Log.Write("ManageCommitOrUninstallAction(...): ... This file is from the installed archive with l'applicazione, it is not moved...", Log.LINE_TYPE_INFOR);
                                // ---------
                            }
                        }
                        //Quando il nuovo installer genera la cartella di backup degli archivi sovrascrivendone una già esistente alla quale l'utente
                        //ha cancellato il contenuto senza cancellare la cartella stessa, sarà possibile eliminare quest'ultima.
                        if (IsDirectoryEmpty(udcDataArchivesBackupFolder, false))
                        {
                            // This covers runs where no file qualified for moving, so no empty
                            // timestamped folder is left behind.
                            try
                            {
                                Directory.Delete(udcDataArchivesBackupFolder);
                                // Log debug
                                Log.Write("ManageCommitOrUninstallAction(...): Delete empty folder '" + udcDataArchivesBackupFolder + "' successfully.", Log.LINE_TYPE_INFOR);
                                // ---------
                            }
                            catch (Exception)
                            {
                                // Log debug
                                Log.Write("ManageCommitOrUninstallAction(...): Delete empty folder '" + udcDataArchivesBackupFolder + "' failed!", Log.LINE_TYPE_ERROR);
                                // ---------
                            }
                        }
                    }
                    else
                    {
                        // Example line: root\<brand>\<app>\Archives\*.* with the brand/app prefix
                        // removed becomes a tab followed by \Archives\*.*.
                        notMovedTempFolder += "\t" + (programDataFolderUDCDataArchivesFolder + "\\*.*").Replace(programDataFolderUDCDataFolder, "") + Environment.NewLine;
                        // Log debug
                        Log.Write("ManageCommitOrUninstallAction(...): GetFolder '" + programDataFolderUDCDataArchivesFolder + "' failed!", Log.LINE_TYPE_ERROR);
                        // ---------
                    }
                }
                else
                {
                    // This is the same report as above, for a backup folder that could not be
                    // created.
                    notMovedTempFolder += "\t" + (programDataFolderUDCDataArchivesFolder + "\\*.*").Replace(programDataFolderUDCDataFolder, "") + Environment.NewLine;
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): Backup folder '" + udcDataArchivesBackupFolder + "' not found!", Log.LINE_TYPE_INFOR);
                    // ---------
                }
            }
            else
            {
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Folder '" + programDataFolderUDCDataArchivesFolder + "' NOT exist!", Log.LINE_TYPE_INFOR);
                // ---------
            }
            // ------------
            // Legge InstalledDataInfo.dat per sapere qual'è l'udc data in uso, e poi se differente cancella la cartella dei dati.
            // ------------
            if (InstOrUninst == AddCustomizations.PHASE_COMMIT)
            {
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Setup phase '" + InstOrUninst + "'...", Log.LINE_TYPE_INFOR);
                // On commit the shortcut is copied before the installed data is checked. Shortcut
                // failures are only logged and never reach the returned message.
                LinksHelper.CopyOrDeleteShortcutForDemoDocuments(InstOrUninst);
                // This reads the same InstalledDataInfo.dat that DeleteUDCDataInUse removes,
                // because that method receives the brand/app folder, not the root.
                string installedUDCDataName = GetInstalledUDCDataNameWithVersion(programDataFolder + UDCDATA_SUFFIX_FILEINFO); // "warptuning_data_9999-99-99".
                // Outcomes of the chain: an empty result keeps the data. An error-prefixed result
                // deletes Data and InstalledDataInfo.dat, and so does any stored name that differs
                // from udcDataArchiveName, whichever way the ordinal comparison falls. Only an
                // exact lowercase match keeps them.
                if (installedUDCDataName == string.Empty)
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): There is no UDC Data in use.", Log.LINE_TYPE_INFOR);
                    // ---------
                }
                else if (installedUDCDataName.Substring(0, PREFIX_RESULT_ERROR.Length) == PREFIX_RESULT_ERROR)
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): There is probably UDC data in use but could not get its version.", Log.LINE_TYPE_INFOR);
                    // ---------
                    notDeletedTempFile = DeleteUDCDataInUse(programDataFolderUDCDataFolder, notDeletedTempFile);
                }
                else if (String.Compare(udcDataArchiveName.ToLower(), installedUDCDataName.ToLower(), StringComparison.Ordinal) == 0)
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): The Setup UDC Data version is already in use.", Log.LINE_TYPE_INFOR);
                    // ---------
                }
                else if (String.Compare(udcDataArchiveName.ToLower(), installedUDCDataName.ToLower(), StringComparison.Ordinal) > 0)
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): The UDC Data version in use is older than the one in Setup. Deleting the UDC Data in use...", Log.LINE_TYPE_INFOR);
                    // ---------
                    notDeletedTempFile = DeleteUDCDataInUse(programDataFolderUDCDataFolder, notDeletedTempFile);
                }
                else if (String.Compare(udcDataArchiveName.ToLower(), installedUDCDataName.ToLower(), StringComparison.Ordinal) < 0)
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): The Setup UDC Data version is older than the one in use! Deleting the UDC Data in use...", Log.LINE_TYPE_INFOR);
                    // ---------
                    notDeletedTempFile = DeleteUDCDataInUse(programDataFolderUDCDataFolder, notDeletedTempFile);
                }
                else
                {
                    // Log debug
                    Log.Write("ManageCommitOrUninstallAction(...): Unexpected UDC Data in use situation! Deleting the UDC Data in use...", Log.LINE_TYPE_INFOR);
                    // ---------
                    notDeletedTempFile = DeleteUDCDataInUse(programDataFolderUDCDataFolder, notDeletedTempFile);
                }
            }
            else if (InstOrUninst == AddCustomizations.PHASE_UNINSTALL)
            {
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Setup phase '" + InstOrUninst + "'...", Log.LINE_TYPE_INFOR);
                // ---------
                LinksHelper.CopyOrDeleteShortcutForDemoDocuments(InstOrUninst);
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Deleting the UDC Data in use...", Log.LINE_TYPE_INFOR);
                // ---------
                notDeletedTempFile = DeleteUDCDataInUse(programDataFolderUDCDataFolder, notDeletedTempFile);
            }
            else
            {
                // Log debug
                Log.Write("ManageCommitOrUninstallAction(...): Setup phase '" + InstOrUninst + "' unknown!", Log.LINE_TYPE_ERROR);
                // ---------
                throw new System.Configuration.Install.InstallException(EXCEPTION_INVALID_SETUP_PHASE.Replace(PLACEHOLDER_PHASE, InstOrUninst));
            }

            // Se l'operazione di spostamento degli archivi non è andata a buon fine
            // o se c'è stato un problema di cancellazione mostra il messaggio corrispondente.
            string messageG;
            // There are three layouts: both lists, moves only, and deletes only. All share the
            // header lines and end with the copy hint. The combined and deletes-only layouts put a
            // blank line after MsgBoxL4; the moves-only layout does not.
            if ((notMovedTempFolder != string.Empty) && (notDeletedTempFile != string.Empty))
            {
                messageG = MsgBoxL1 + Environment.NewLine + Environment.NewLine +
                        MsgBoxL2 + Environment.NewLine +
                        MsgBoxL3 + Environment.NewLine +
                        MsgBoxL4 + Environment.NewLine + Environment.NewLine +
                        Folder + Environment.NewLine + "\t" + programDataFolderUDCDataFolder + Environment.NewLine +
                        ToMove + Environment.NewLine + notMovedTempFolder +
                        ToDelete + Environment.NewLine + notDeletedTempFile + Environment.NewLine +
                        NotMovedOrDeletedMessageSuffix;
            }
            else if (notMovedTempFolder != string.Empty)
            {
                messageG = MsgBoxL1 + Environment.NewLine + Environment.NewLine +
                        MsgBoxL2 + Environment.NewLine +
                        MsgBoxL3 + Environment.NewLine +
                        MsgBoxL4 + Environment.NewLine +
                        Folder + Environment.NewLine + "\t" + programDataFolderUDCDataFolder + Environment.NewLine +
                        ToMove + Environment.NewLine + notMovedTempFolder + Environment.NewLine +
                        NotMovedOrDeletedMessageSuffix;
            }
            else if (notDeletedTempFile != string.Empty)
            {
                messageG = MsgBoxL1 + Environment.NewLine + Environment.NewLine +
                        MsgBoxL2 + Environment.NewLine +
                        MsgBoxL3 + Environment.NewLine +
                        MsgBoxL4 + Environment.NewLine + Environment.NewLine +
                        Folder + Environment.NewLine + "\t" + programDataFolderUDCDataFolder + Environment.NewLine +
                        ToDelete + Environment.NewLine + notDeletedTempFile + Environment.NewLine +
                        NotMovedOrDeletedMessageSuffix;
            }
            else
            {
                // An empty string tells ManageActionCommit to skip the message box.
                messageG = string.Empty;
            }

            // Log debug
            Log.Write("ManageCommitOrUninstallAction(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
            return messageG;
        }
        /// <summary>
        /// Uninstall wrapper: the returned message is only written to the log, so no box appears
        /// during uninstall even when items were left behind.
        /// </summary>
        static void ManageActionUninstall(string appVersion, string udcDataArchiveName)
        {
            // Log debug
            Log.Write("ManageActionUninstall(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("ManageActionUninstall(...): appVersion = \"" + appVersion + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("ManageActionUninstall(...): udcDataArchiveName = \"" + udcDataArchiveName + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string message = ManageCommitOrUninstallAction(appVersion, udcDataArchiveName, AddCustomizations.PHASE_UNINSTALL);
            // Log debug
            Log.Write("ManageActionUninstall(...): message = \"" + message + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("ManageActionUninstall(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
        }
        /// <summary>
        /// Commit wrapper: a non-empty message is shown in a blocking box titled with MessageTitle,
        /// so ManageUDCData must set that title before calling this.
        /// </summary>
        static void ManageActionCommit(string appVersion, string udcDataArchiveName)
        {
            // Log debug
            Log.Write("ManageActionCommit(...): Start...", Log.LINE_TYPE_INFOR);
            Log.Write("ManageActionCommit(...): appVersion = \"" + appVersion + "\"", Log.LINE_TYPE_INFOR);
            Log.Write("ManageActionCommit(...): udcDataArchiveName = \"" + udcDataArchiveName + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string message = ManageCommitOrUninstallAction(appVersion, udcDataArchiveName, AddCustomizations.PHASE_COMMIT);
            // Log debug
            Log.Write("ManageActionCommit(...): message = \"" + message + "\"", Log.LINE_TYPE_INFOR);
            if (message != string.Empty)
            {
                // Log debug
                Log.Write("ManageActionCommit(...): Script execution failed!", Log.LINE_TYPE_ERROR);
                // ---------
                // If files have not been moved from the archives folder, or if an archive cannot be deleted...
                // ...shows a message.
                MessageBox.Show(message, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // Log debug
                Log.Write("ManageActionCommit(...): Script execution completed successfully.", Log.LINE_TYPE_INFOR);
                // ---------
            }
            // Log debug
            Log.Write("ManageActionCommit(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
        }
        #region Public ****************************************************************************************************
        // Performs the phase install, commit or uninstall of the setup UDC data archives.
        public static void ManageUDCData(System.Configuration.Install.InstallContext Context, string InstOrUninst)
        {
            // Log debug
            Log.Write("ManageUDCData(...): Start...", Log.LINE_TYPE_INFOR);
            // ---------
            if ((InstOrUninst == AddCustomizations.PHASE_COMMIT) || (InstOrUninst == AddCustomizations.PHASE_UNINSTALL))
            {
                // Log debug
                Log.Write("ManageUDCData(...): InstOrUninst = \"" + InstOrUninst + "\" < Is valid.", Log.LINE_TYPE_INFOR);
                // ---------
            }
            else
            {
                // Log debug
                Log.Write("ManageUDCData(...): InstOrUninst = \"" + InstOrUninst + "\" < Is NOT valid!", Log.LINE_TYPE_INFOR);
                // ---------
                throw new System.Configuration.Install.InstallException(EXCEPTION_INVALID_SETUP_PHASE.Replace(PLACEHOLDER_PHASE, InstOrUninst));
            }

            // Extract parameters from Context.Parameters array.
            string appVersion = Context.Parameters.ContainsKey(KEY_APPLICATIONVERSION) ? Context.Parameters[KEY_APPLICATIONVERSION] : string.Empty;
            // Log debug
            Log.Write("ManageUDCData(...): CustomActionData parameter: AppVersion = \"" + appVersion + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            string udcDataArchiveName = Context.Parameters.ContainsKey(KEY_UDCDATAARCHIVENAME) ? Context.Parameters[KEY_UDCDATAARCHIVENAME] : string.Empty;
            // Log debug
            Log.Write("ManageUDCData(...): CustomActionData parameter: UDCDataArchiveName = \"" + udcDataArchiveName + "\"", Log.LINE_TYPE_INFOR);
            // ---------
            if (appVersion != "" && udcDataArchiveName != "")
            {
                // This line is reached only when both parameters are non-empty. Otherwise the
                // method logs and returns, and nothing is moved or deleted. Replace removes every
                // occurrence of the lowercase prefix, so a name written in a different case keeps
                // it.
                string udcDataArchiveVersion = udcDataArchiveName.Replace(UDCDATA_FILENAME_PREFIX, ""); // "9999-99-99"
                // Log debug
                Log.Write("ManageUDCData(...): udcDataArchiveVersion = \"" + udcDataArchiveVersion + "\"", Log.LINE_TYPE_INFOR);
                // ---------
            }
            else
            {
                // Log debug
                Log.Write("ManageUDCData(...): The parameters above cannot be empty!", Log.LINE_TYPE_INFOR);
                // ---------
                return;
            }
            // This static title is shared with ManageActionCommit and must be set before the
            // dispatch below. Example: version V and archive name N give Brand.TITLE followed by "
            // V data N".
            MessageTitle = MESSAGEBOX_TITLE_PREFIX + " " + appVersion + " data " + udcDataArchiveName;
            // The earlier phase check has already rejected any other value, so exactly one of
            // these two branches runs.
            if (InstOrUninst == AddCustomizations.PHASE_COMMIT)
            {
                ManageActionCommit(appVersion, udcDataArchiveName);
            }
            else if (InstOrUninst == AddCustomizations.PHASE_UNINSTALL)
            {
                ManageActionUninstall(appVersion, udcDataArchiveName);
            }
            // Log debug
            Log.Write("ManageUDCData(...): End.", Log.LINE_TYPE_INFOR);
            // ---------
        }
        #endregion
    }
}
