namespace Cyvanor.Pritenia.Outlook.Service
{
    using System;
    using System.IO;
    using System.Reflection;

    internal class Logging
    {
        private static FileStream GetLogFile()
        {
            return new FileStream(GetUserAppDataPath() + "\\PriteniaLog.txt", FileMode.Append);
        }

        /// <summary>
        /// Returns the Application Data Path (company/version)
        /// </summary>
        /// <returns>Application data path</returns>
        /// <remarks>
        /// We are loading the data like this since we don't want to hardcode the company and versin .. 
        /// </remarks>
        public static string GetUserAppDataPath()
        {
            Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();

            Type myType = typeof(System.Reflection.AssemblyCompanyAttribute);
            // Takes the first company attribute of the entry assembly; if that assembly has no
            // such attribute, indexing throws instead of yielding a path.
            System.Reflection.AssemblyCompanyAttribute myAttribute = (System.Reflection.AssemblyCompanyAttribute)assembly.GetCustomAttributes(myType, false)[0];
            // The path ends in the assembly version, so each installed version writes its own log
            // under roaming application data.
            return Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + myAttribute.Company + "\\" + assembly.GetName().Version.ToString();
        }

        public static void Log(string message, LogType type)
        {
            try
            {
                // Append mode creates the file if absent, but the folder must already exist or
                // opening throws.
                using (StreamWriter writer = new StreamWriter(GetLogFile()))
                {
                    writer.WriteLine(type.ToString() + "\t" + message);
                }
            }
            catch
            {
                // If we fail to write the log we should just proceed normal.
            }
        }

        public enum LogType
        {
            Info,
            Warning,
            Error,
            SuccessAudit
        }
    }
}
