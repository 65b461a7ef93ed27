// Stand-in for the host's common library (namespace AocCommon): the application log (Log.Add
// appends one line to a log file) with its Assembly/Severity/Category enums, and the
// UserProfile and ErrorReturnCode constants. Written from vellaTra's calls only.
using System;
using System.IO;
using System.Threading;

namespace AocCommon
{
    /// <summary>Source of a log line: the component that writes it.</summary>
    public enum Assembly
    {
        VELLATRA = 1,
        CSCAPIFORM = 2,
        MANAGED_TOLERANT_SERVER = 3,
    }

    /// <summary>Level of a log line: debug, information, warning, error.</summary>
    public enum Severity
    {
        DEBUG = 0,
        INFO = 1,
        Minor = 2,
        ERROR = 3,
    }

    /// <summary>Subject of a log line.</summary>
    public enum Category
    {
        NONE = 0,
        Generic = 1,
        Application = 2,
        ApplicationHealth = 3,
        MAIN = 4,
        INIT = 5,
        TXT = 6,
        BLF = 7,
        SUPERVISION = 8,
        UserAction = 9,
        Validation = 10,
        Technical = 11,
        Diagnostic = 12,
        MIRROR_BLF_TO_EXCHANGE = 13,
        CSCAPIFORM = 14,
        Exception = 15,
        ProgramError = 16,
    }

    /// <summary>The application log: one line per Add, appended to the file named by the
    /// VELLATRA_LOG environment variable, else vellaTra.log in the temporary folder.</summary>
    public class Log
    {
        static readonly object s_Lock = new object();

        public Log()
        {
        }

        /// <summary>Appends one line. Thread-safe; never throws.</summary>
        public void Add(Assembly assembly, Severity severity, Category category, string text)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    + " [" + Thread.CurrentThread.ManagedThreadId + "] "
                    + severity + " " + assembly + " " + category + ": "
                    + (text ?? "").Replace("\r", " ").Replace("\n", " ")
                    + Environment.NewLine;
                lock (s_Lock)
                {
                    File.AppendAllText(FilePath, line);
                }
            }
            catch
            {
                // A log that cannot be written is not an error of the caller.
            }
        }

        static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("VELLATRA_LOG");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "vellaTra.log");
                }
                return path;
            }
        }
    }

    /// <summary>Client profiles that the site list compares with BlfForm.Profile (3 = operator).</summary>
    public class UserProfile
    {
        public const int SUPERVISOR = 2;
        public const int ADMIN = 3;
    }

    /// <summary>Return codes of the central-services calls.</summary>
    public class ErrorReturnCode
    {
        public const int SV_SUCCESS = 0;
    }
}
