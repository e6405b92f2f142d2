using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace App
{
    #region Base
    /* Base
     */
    abstract class CrashReporter
    {
        #region Abstract methods
        protected abstract void WriteReport(string report);
        #endregion


        #region Methods
        public virtual void Register()
        {
            // The handler stays attached for the life of the domain; calling Register twice makes
            // every crash report twice.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }


        public void Report(Exception exception)
        {
            StringBuilder report = new StringBuilder();

            // The report text is also the duplicate key, so it must stay free of timestamps or
            // other per-run data.
            report.AppendLine(StringTable.Get(30069) + AppInfo.DataDirectory + StringTable.Get(29958));
            report.AppendLine();
            report.AppendLine(String.Format(StringTable.Get(30025), exception.GetType()));
            report.AppendLine(StringTable.Get(30126) + exception.Message);
            report.AppendLine(StringTable.Get(30052) + exception.StackTrace);

            if (exception.InnerException != null)
                report.AppendLine(String.Format(StringTable.Get(31338), exception.InnerException));

            WriteReport(report.ToString());
        }


        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be a non-Exception object; that cast then throws inside the
            // handler.
            Report((Exception)e.ExceptionObject);
        }
        #endregion
    }
    #endregion



    #region EventLogger
    /* EventLogger
     */
    static class EventLogger
    {
        #region Methods
        public static void LogException(Exception exception)
        {
            WriteEventLog(exception.ToString());
        }


        public static void WriteEventLog(string fullLog)
        {
            try
            {
                bool isLogNotAccessible;

                // Creating a source needs administrative rights; without them the call throws and
                // the catch below drops the entry.
                isLogNotAccessible = !System.Diagnostics.EventLog.SourceExists(SourceName);

                if (isLogNotAccessible)
                    System.Diagnostics.EventLog.CreateEventSource(SourceName, SourceName);

                // The check is repeated because a source created moments ago may not yet be
                // registered, and writing then would fail.
                isLogNotAccessible = !System.Diagnostics.EventLog.SourceExists(SourceName);
                if (isLogNotAccessible)
                    return;

                System.Diagnostics.EventLog.WriteEntry(SourceName, fullLog, System.Diagnostics.EventLogEntryType.Error, 0, 0);
            }
            catch { }
        }
        #endregion


        #region Keys
        public readonly static string SourceName = "TntDriveUI";
        #endregion
    }
    #endregion



    #region FileCrashReporter
    /* FileCrashReporter
     */
    sealed class FileCrashReporter : CrashReporter
    {
        #region Getter-Setter
        public static FileCrashReporter Instance
        {
            get
            {
                return instance.Value;
            }
        }

        static readonly Lazy<FileCrashReporter> instance = new Lazy<FileCrashReporter>(
            () => new FileCrashReporter());
        #endregion




        #region Constructors
        public FileCrashReporter()
        {
        }
        #endregion


        #region Getter-Setter
        DirectoryInfo logFolderDriectoryInfo
        {
            get
            {
                // CreateDirectory returns the existing folder when it is present, so each access
                // makes sure it exists.
                return Directory.CreateDirectory(Path.Combine(Logger.LogDirectory.FullName, "Logs"));
            }
        }
        #endregion


        #region Methods
        private string GenerateTodayFullPath(DateTime now)
        {
            return Path.Combine(
                logFolderDriectoryInfo.FullName,
                string.Format("{0}-{1}-{2} {3}-{4}-{5} {6}",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond));
        }

        private bool isExistedLog(string latestShortMessage)
        {
            // Each existing report is read in full for every new crash, so the cost grows with the
            // folder size.
            var latestLogs = logFolderDriectoryInfo.GetFiles()
                .Select((file) => System.IO.File.ReadAllText(file.FullName))
                .Where((text) => text == latestShortMessage);

            return latestLogs.Any();
        }

        protected override void WriteReport(string fullLog)
        {
            try
            {
                // An identical report already on disk is not written again, but it still goes to
                // the Logger below.
                if (!isExistedLog(fullLog))
                    System.IO.File.WriteAllText(GenerateTodayFullPath(DateTime.Now), fullLog);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex);
            }

            // Kept in its own try so that a file failure does not stop the Logger write, and the
            // reverse.
            try
            {
                Logger.LogError(fullLog);
            }
            catch (Exception ex)
            {
                EventLogger.LogException(ex);
            }
        }
        #endregion
    }
    #endregion





    #region IniParser
    /* IniParser
     */
    sealed class IniParser
    {
        #region Keys
        private readonly static string ITEM_START = "[";
        private readonly static string ITEM_END = "]";
        /// <summary>
        /// Both markers are the same character, so the second test in IsComment never adds a match.
        /// </summary>
        private readonly static string COMMENT_START = "#";
        private readonly static string COMMENT_END = "#";
        private readonly static string KEY_VALUE_DELIMITER = "=";
        #endregion

        #region Flow
        Dictionary<string, Dictionary<string, string>> items;
        #endregion


        #region Constructors
        public IniParser(string fullPath)
        {
            items = GetItems(fullPath);
        }
        #endregion


        #region Getter-Setter
        public string[] SectionNames
        {
            get
            {
                return items.Keys.ToArray();
            }
        }
        #endregion



        #region Methods
        public string GetValue(string keyName, string valueName)
        {
            if (!IsExisted(keyName, valueName))
                return null;

            return items[keyName][valueName];
        }


        private bool IsExisted(string keyName, string valueName)
        {
            if (!items.ContainsKey(keyName))
                return false;

            if (items[keyName].ContainsKey(valueName))
                return true;

            return false;
        }



        #region Static methods
        /// <summary>
        /// A missing file gives an empty map with a warning rather than an exception.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> GetItems(string fullPath)
        {
            Dictionary<string, Dictionary<string, string>> items = new Dictionary<string, Dictionary<string, string>>();

            if (!FileHelper.FileExists(fullPath))
            {
                Logger.LogWarning("You requests the unknown item on " + fullPath);
                return items;
            }


            string keyNameCache = null;
            string[] lines = File.ReadAllLines(fullPath);

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                if (IsNullOrBlank(line))
                    continue;

                if (!IsComment(line))
                    if (IsKey(line))
                    {
                        keyNameCache = GetKeyName(line);

                        // On a repeated section only the first copy is kept; its later pairs are
                        // still added into that first copy, because the current section name is
                        // already set.
                        if (items.ContainsKey(keyNameCache))
                        {
                            Logger.LogWarning("Why does existing the item? " + keyNameCache + StringTable.Get(31373));
                            continue;
                        }

                        items.Add(keyNameCache, new Dictionary<string, string>());
                    }
                    else
                    {
                        // Pairs before the first section header are skipped.
                        if (items.Keys.Count <= 0)
                            continue;

                        string[] keyValuePair = line.Split(new string[1] { KEY_VALUE_DELIMITER }, StringSplitOptions.None);
                        string valueName = null;
                        string valueText = null;

                        #region Find
                        // Lines with no '=' are skipped; with several, only the first two parts
                        // are used, so "a=b=c" stores "b".
                        if (keyValuePair.Length <= 1)
                            continue;

                        valueName = keyValuePair[0].Trim();
                        valueText = keyValuePair[1].Trim();

                        // The first value of a repeated name wins and later ones are only logged.
                        if (items[keyNameCache].ContainsKey(valueName))
                        {
                            Logger.LogWarning(StringTable.Get(31930) + keyNameCache + StringTable.Get(31778) + valueName + StringTable.Get(31373));
                            continue;
                        }
                        #endregion



                        items[keyNameCache].Add(valueName, valueText);
                    }
            }

            return items;
        }


        private static bool IsNullOrBlank(string text)
        {
            if (text == null)
                return true;

            if (text.Trim().Length == 0)
                return true;

            return false;
        }


        private static bool IsComment(string text)
        {
            if (text.Trim().StartsWith(COMMENT_START))
                return true;

            if (text.Trim().StartsWith(COMMENT_END))
                return true;

            return false;
        }


        private static bool IsKey(string text)
        {
            // Tested on the trimmed line, so a header with leading or trailing spaces is still a
            // header.
            if (!text.Trim().StartsWith(ITEM_START))
                return false;
            if (!text.Trim().EndsWith(ITEM_END))
                return false;

            return true;
        }


        private static string GetKeyName(string text)
        {
            // TrimStart and TrimEnd strip every repeated bracket, so "[[a]]" gives "a".
            return text.Trim().TrimStart(ITEM_START[0]).TrimEnd(ITEM_END[0]).Trim();
        }
        #endregion

        #endregion
    }
    #endregion
}
