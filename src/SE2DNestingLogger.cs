using System;
using System.IO;

namespace SE2DNestingInstaller
{
    /// <summary>
    /// The setup form's own log, SE2DNestingSetup.log in the temp folder. An entry opens the log
    /// when it is closed.
    /// </summary>
    public static class SE2DNestingLogger
    {
        static readonly string strLogFile = Path.Combine(Path.GetTempPath(), "SE2DNestingSetup.log");
        static StreamWriter logWriter = null;

        public static void WriteLogEntry(string strEntry)
        {
            if (logWriter == null)
            {
                logWriter = new StreamWriter(new FileStream(strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                logWriter.AutoFlush = true;
            }
            logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strEntry);
        }

        public static void CloseLog()
        {
            if (logWriter != null)
            {
                logWriter.Close();
                logWriter = null;
            }
        }
    }
}
