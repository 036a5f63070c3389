/*
 * Appends each message, prefixed with the current local date and time, to a per-day text file in a
 * Logs folder beside the executing assembly. Each message is also echoed to the console and raised
 * through DiagsLogEvent. The folder is resolved on the first call and reused after that. Every
 * line opens, writes and closes the file under a shared lock, so concurrent callers append whole
 * lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CubeInterface
{
    public class DiagsLog
    {
        public delegate void DiagsLogDelegate(string diagsLogMessage);
        public static event DiagsLogDelegate DiagsLogEvent;

        private static string logPath = null;
        private static StreamWriter sw = null;
        private static object diagnosticsLogFileLock = new object();

        public static void WriteLine(string logMessage)
        {
            if (logPath == null)
            {
                // CodeBase is a URI, so its path is unescaped (for example %20 back to a space)
                // before the directory is taken.
                string codeBase = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // Built in a local and published once ready, so another thread never writes to a
                // half-built path.
                string logFolder = Path.GetDirectoryName(path);
                logFolder = Path.Combine(logFolder, "Logs");
                // A failure to create the folder is ignored; the later write then fails and is
                // reported only on the console.
                if (!Directory.Exists(logFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                    catch
                    {}
                }
                logPath = logFolder;
            }

            // Builds the file-name date as the year, a two-digit month and a two-digit day, so
            // month 3 becomes 03 and the file names sort by date.
            StringBuilder date = new StringBuilder();
            date.Append(DateTime.Now.Year.ToString());
            if (DateTime.Now.Month < 10)
                date.Append("0");
            date.Append(DateTime.Now.Month.ToString());
            if (DateTime.Now.Day < 10)
                date.Append("0");
            date.Append(DateTime.Now.Day.ToString());

            string msg = DateTime.Now.ToString() + " " + logMessage;

            lock (diagnosticsLogFileLock)
            {
                try
                {
                    sw = new StreamWriter(logPath + "\\Status Event Data Connector diagnostics log " + date + ".txt", true);
                    sw.WriteLine(msg);
                    sw.Close(); sw = null;
                    Console.WriteLine(msg);
                    // Subscribers run while the lock is held, so log calls from other threads wait
                    // for them.
                    if (DiagsLogEvent != null) DiagsLogEvent(msg);
                }
                catch (Exception e)
                {
                    Console.WriteLine("a\n" + e);
                }
                finally
                {
                    try
                    {
                        if (sw != null)
                        {
                            sw.Close(); sw = null;
                        }
                    }
                    catch
                    { }
                }
            }
        }

    }
}
