using System;
using System.IO;

namespace BRLog
{
    /// <summary>
    /// Writes the library's error messages to BRLog.log in the program's base folder
    /// </summary>
    public static class Log
    {
        private static readonly object _Lock = new object();

        /// <summary>
        /// Appends the message as one line, after the date and time.
        /// </summary>
        public static void Write(string message)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BRLog.log");
            lock (_Lock)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// The exception that the library throws for every failure, carrying the message.
    /// </summary>
    public class MyException : Exception
    {
        public MyException(string message)
            : base(message)
        {
        }
    }
}
