/*
 * Appends lines to a per-day text file through one shared static OperaLogger instance. Each line
 * holds the time, the log type and the message, separated by tabs and pipes. Callers must set the
 * folder, and optionally a service prefix, before logging.
 */
using System;
using System.IO;

namespace Briteria
{
    public static class Logger
    {
        public static OperaLogger logger = new OperaLogger();
    }
    
    public enum LogType
    {
        Info,
        Action,
        Error
    }
    
    public class OperaLogger
    {
        public string logFileName {get; set;}
        public string serviceName {get;set;}
        public bool log(string message, LogType type)
        {
            // Returns false without writing while no folder is set.
            if (string.IsNullOrEmpty(logFileName))
                return false;
            try
            {
                // logFileName is used as the directory. The file name is the optional service name
                // followed by the day, month and year, joined without padding or separators, so
                // each calendar day gets its own file.
                if (!string.IsNullOrEmpty(this.serviceName))
                    File.AppendAllText(Path.Combine(logFileName, this.serviceName + DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + ".txt"), string.Format("{0}\t|{1}\t|{2}\n", DateTime.Now, type, message));
                else
                    File.AppendAllText(Path.Combine(logFileName, DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString() + ".txt"), string.Format("{0}\t|{1}\t|{2}\n", DateTime.Now, type, message));
                return true;
            }
            catch (Exception ex)
            {
                // Any write failure is swallowed and reported only as false.
                return false;
            }
        }
    }
}
