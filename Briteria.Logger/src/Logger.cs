/*
 * Turns a message, an exception and optional named values into one tab-separated line and appends
 * it to a daily text file. Each public Log overload funnels into the main Log, which joins the
 * text parts. It reduces the caller file path to a class name and hands everything to the two
 * PrivLog methods, which add the caller location, timestamp and log type. Nothing is written until
 * LogFolderPath is set, and write failures come back as false rather than exceptions. LogData
 * values are rendered through ReflectionHelper.PrintProperties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using rides.protocol;

namespace Briteria.Logger
{
    public static class Logger
    {
        /// <summary>
        /// Shared process-wide instance with no folder configured, so its Log calls return false
        /// until LogFolderPath is assigned.
        /// </summary>
        public static OperaLogger Default = new OperaLogger();
    }

    public class OperaLogger
    {
        public string LogFolderPath { get; set; }
        public string LogFileNamePrefix { get; set; }

        /// <summary>
        /// Appends "Code: " plus resEx._dwec to the message, with ", " between them when the
        /// message is non-empty, and flags a missing inner exception in the text before logging it
        /// as an Error.
        /// </summary>
        public bool Log(string message, ResException resEx, LogData logData = null,
            [CallerMemberName] string name = "",
            [CallerLineNumber] int line = -1,
            [CallerFilePath] string path = "")
        {
            if (!string.IsNullOrEmpty(message))
                message += ", ";
            message += $"Code: {resEx._dwec}{(resEx.Exception == null ? ", resEx.Exception == null" : "")}";
            return Log(message, LogType.Error, resEx.Exception, logData, name, line, path);
        }

        public bool Log(System.Exception ex, LogData logData = null, [CallerMemberName] string name = "", [CallerLineNumber] int line = -1,
            [CallerFilePath] string path = "")
        {
            return Log(null, LogType.Error, ex, logData, name, line, path);
        }

        public bool Log(string message, System.Exception ex, LogData logData = null, [CallerMemberName] string source = "",
            [CallerLineNumber] int line = -1,
            [CallerFilePath] string path = "")
        {
            return Log(message, LogType.Error, ex, logData, source, line, path);
        }

        /// <summary>
        /// Parts are joined in a fixed order: message, then the exception, then the LogData. With
        /// only an exception, its full ToString() replaces the empty message. With both, they are
        /// joined by ", Full Exception: ".
        /// </summary>
        public bool Log(string message, LogType type = LogType.Info, System.Exception ex = null, LogData logData = null,
            [CallerMemberName] string source = "",
            [CallerLineNumber] int line = -1,
            [CallerFilePath] string path = "")
        {
            var logMessage = message;
            if (ex != null)
            {
                logMessage = string.IsNullOrEmpty(message) ? ex.ToString() : message + ", Full Exception: " + ex;
            }

            if (logData != null)
            {
                if (!string.IsNullOrEmpty(logMessage))
                    logMessage += ", ";
                logMessage += "LogData: " + logData;
            }

            // The regex takes the last backslash-separated segment, so "C:\src\Foo.cs" yields
            // "Foo.cs" and then "Foo" once the extension is stripped.
            var cName = Path.GetFileNameWithoutExtension(new Regex(@"[^\\]+(?=\\$|$)").Match(path).Value);
            return PrivLog(cName, source, line, logMessage, type);
        }

        /// <summary>
        /// Returns false when no folder is configured. Any exception from the append, such as a
        /// missing folder or a locked file, is swallowed and also reported as false, so logging
        /// never throws.
        /// </summary>
        private bool PrivLog(string message, LogType type)
        {
            if (string.IsNullOrEmpty(LogFolderPath))
                return false;
            var n = System.DateTime.Now;
            try
            {
                // One file per local day, named yyyyMMdd.txt, or prefix-yyyyMMdd.txt when
                // LogFileNamePrefix is set. Each call appends one timestamp, type and message
                // line.
                File.AppendAllText(
                    !string.IsNullOrEmpty(LogFileNamePrefix)
                        ? Path.Combine(LogFolderPath, $"{LogFileNamePrefix}-{n.Year:0000}{n.Month:00}{n.Day:00}.txt")
                        : Path.Combine(LogFolderPath, $"{n.Year:0000}{n.Month:00}{n.Day:00}.txt"),
                    $"{n}\t|{type}\t|{message}\n");
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Prepends "class&lt;TAB&gt;method:line&lt;TAB&gt;|" to the message, so a full entry reads
        /// timestamp, type, location, then text, separated by "|".
        /// </summary>
        private bool PrivLog(string className, string methodName, int line, string message, LogType type)
        {
            return PrivLog($"{className}\t{methodName}:{line}\t|{message}", type);
        }
    }

    public class LogData
    {
        private readonly List<System.Tuple<string, object>> _dataList = new List<System.Tuple<string, object>>();

        public LogData(string name, object obj)
        {
            _dataList.Add(new System.Tuple<string, object>(name, obj));
        }

        public LogData(string name1, object obj1, string name2, object obj2)
        {
            _dataList.Add(new System.Tuple<string, object>(name1, obj1));
            _dataList.Add(new System.Tuple<string, object>(name2, obj2));
        }

        public LogData(string name1, object obj1, string name2, object obj2, string name3, object obj3)
        {
            _dataList.Add(new System.Tuple<string, object>(name1, obj1));
            _dataList.Add(new System.Tuple<string, object>(name2, obj2));
            _dataList.Add(new System.Tuple<string, object>(name3, obj3));
        }

        /// <summary>
        /// Each key is the value's runtime type name. A null element makes GetType throw, and the
        /// catch keeps the fallback "parN" with its 1-based position, so LogData(5, null) gives
        /// keys "Int32" and "par2". Two arguments of (string, object) bind to the named constructor
        /// instead.
        /// </summary>
        public LogData(params object[] objs)
        {
            var cont = 1;
            foreach (var o in objs)
            {
                var key = "par" + cont;
                try
                {
                    key = o.GetType().Name;
                }
                catch (System.Exception)
                {
                }
                _dataList.Add(new System.Tuple<string, object>(key, o));
                cont++;
            }
        }

        public LogData(List<System.Tuple<string, object>> list)
        {
            foreach (var o in list)
            {
                _dataList.Add(o);
            }
        }

        /// <summary>
        /// Entries are joined with ";" as "name -&gt; properties". A value whose type exposes no
        /// properties prints nothing after the arrow.
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", _dataList.Select(c => c.Item1 + " -> " + ReflectionHelper.PrintProperties(c.Item2)));
        }
    }

    public enum LogType
    {
        Info,
        Action,
        Error
    }
}
