using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Forms; // Needed by showing a MessageBox.

namespace AddCustomizationCustomActions
{
    /// <summary>
    /// Mode starts at MODE_NOTINITIALIZED and is set by Initialize from the config file. Write
    /// produces nothing until then.
    /// </summary>
    static class Log
    {
        public const string LINE_TYPE_EMPTY = "   ";
        public const string LINE_TYPE_INFOR = "(i)";
        public const string LINE_TYPE_WARNI = "/!\\";
        public const string LINE_TYPE_ERROR = "[x]";

        const string SEPARATORLINE = "****************************************************************************************************************************************************************";
        /// <summary>
        /// Config format: the first line is the mode (0 none, 1 file, 2 message box) and the second
        /// line is the log path for mode 1. Environment variables are expanded in both paths.
        /// </summary>
        const string SETUPCUSTOMACTION_LOG_CONFIG_FFN = "%USERPROFILE%\\Documents\\WarpTuning_SetupCustomActions_Log.config";

        const int MODE_NOTINITIALIZED = -1;

        const int MODE_NONE = 0;
        const int MODE_FILE = 1;
        const int MODE_MESSAGEBOX = 2;

        const int MODE_MIN = MODE_NONE;
        const int MODE_MAX = MODE_MESSAGEBOX;

        const string NEWLINEREPLACE = "   ";
        const string DATETIMEFORMAT = "yyyy/MM/dd HH:mm:ss:ffff";
        const string MESSAGEBOX_TITLE = "LOG";

        static int Mode = MODE_NOTINITIALIZED;
        static string FullFileName = string.Empty;
        static string Title = string.Empty;

        #region Private ***************************************************************************************************

        // Writes the 'text' at the end of the 'FullFileName' text file.
        static void FileWrite(string text)
        {
            if (FullFileName != string.Empty)
            {
                try
                {
                    // Encoding.Unicode is UTF-16, so the log has to be read as UTF-16.
                    File.AppendAllText(FullFileName, text, Encoding.Unicode);
                }
                catch (Exception)
                {
                    // Clearing the name silences all later writes, so one failure is not retried
                    // on every line.
                    FullFileName = string.Empty;
                }

            }
        }

        // Builds the line to write into log.
        static string BuildLine(string text, string lineType)
        {
            // Each entry is one line: "timestamp<TAB>type<TAB>text". Only Environment.NewLine is
            // replaced, e.g. "a\r\nb" becomes "a   b". Empty text gets the blank marker instead of
            // lineType.
            text = DateTime.Now.ToString(DATETIMEFORMAT) + "\t" + (text == string.Empty ? LINE_TYPE_EMPTY : lineType) + "\t" + text.Replace(Environment.NewLine, NEWLINEREPLACE) + Environment.NewLine;
            return text;
        }

        #endregion

        #region Public ****************************************************************************************************

        // Writes the 'text' ar the end of:
        // - the 'FullFileName' text file, if the 'Mode' has this value: 'MODE_FILE'.
        // - the 'Title' box window, if the 'Mode' has this value: 'MODE_MESSAGEBOX'.
        // - exiting from the method, if the 'Mode' has this value: 'MODE_NONE'.
        public static void Write(string text, string lineType = LINE_TYPE_INFOR)
        {

            if (Mode != MODE_NONE)
            {
                if (Mode == MODE_FILE)
                {
                    FileWrite(BuildLine(text, lineType));
                }
                else if (Mode == MODE_MESSAGEBOX)
                {
                    // Message box mode blocks on every call and shows the raw text without
                    // timestamp or type.
                    MessageBox.Show(text, MESSAGEBOX_TITLE);
                }
            }
        }

        // Builds the log header. The passed 'setupPhase' is written at the end of the appplication name.
        public static void WriteHeader(string setupPhase)
        {
            Write(string.Empty);
            Write(string.Empty);
            Write(string.Empty, LINE_TYPE_INFOR);
            Write(SEPARATORLINE, LINE_TYPE_INFOR);
            Write(setupPhase + " (" + Assembly.GetExecutingAssembly().GetName().Name + " version " + (Assembly.GetExecutingAssembly().GetName().Version.ToString()) + ")", LINE_TYPE_INFOR);
            Write(SEPARATORLINE, LINE_TYPE_INFOR);
        }

        /* The 'Mode' variabile types are these:
           NOT INITIALIZED = -1
           FILE = 1
           MESSAGEBOX = 2
           OTHER (NONE, debug not activated) = OTHER
        */
        public static void Initialize(string setupPhase)
        {
            // Once a valid mode is set, the config file is not read again, and later phases in the
            // same process only add a header.
            if (Mode >= MODE_MIN && Mode <= MODE_MAX)
            {
                WriteHeader(setupPhase);
                return;
            }

            // Reading the file which has the mode and option.
            // In the case of error the log function is disabled.
            // WARNING: the file may not exist at all.
            string[] lines = null;
            try
            {
                lines = File.ReadAllLines(Environment.ExpandEnvironmentVariables(SETUPCUSTOMACTION_LOG_CONFIG_FFN));
            }
            catch (Exception)
            {
                Mode = MODE_NONE;
                FullFileName = string.Empty;
                return;
            }

            // The 'lines' variable contains the config file lines.
            // The first line is the mode.
            // The second line is the option of the 'MODE_FILE" mode. 
            //   In the 'MODE_FILE' mode the second line is the text filename where the log is recorded.
            // A 'lines.Length' value equal to zero only happens when creating the file, if the file is empty.
            if (lines.Length != 0)
            {
                // Get the mode.
                if (!int.TryParse(lines[0], out Mode))
                {
                    // A first line that is not a number turns logging off.
                    Mode = MODE_NONE;
                }
                // If the mode is not identified the log function is disabled.
                if (Mode < MODE_MIN || Mode > MODE_MAX)
                {
                    Mode = MODE_NONE;
                }
            }

            // If the mode is in 'MODE_FILE' mode, the second line of the config file (the option of the 'MODE_FILE" mode) is the full flename of the log.
            if (Mode == MODE_FILE)
            {
                if (lines.Length > 1)
                {
                    // Get the full log filename.
                    try
                    {
                        FullFileName = Environment.ExpandEnvironmentVariables(lines[1]);
                        // GetFullPath resolves a relative path against the current directory of
                        // the setup process. It throws on invalid characters, which turns logging
                        // off.
                        FullFileName = System.IO.Path.GetFullPath(FullFileName);
                    }
                    catch (Exception)
                    {
                        FullFileName = string.Empty;
                        Mode = MODE_NONE;
                    }
                }
                else
                {
                    FullFileName = string.Empty;
                    // Mode 1 without a second line has nowhere to write, so logging is turned off.
                    Mode = MODE_NONE;
                }
            }
            else
            {
                // An empty config file also ends up here with Mode still MODE_NOTINITIALIZED.
                // Nothing is written, and the next Initialize reads the file again.
                FullFileName = string.Empty;
            }

            WriteHeader(setupPhase);
        }

        #endregion
    }
}
