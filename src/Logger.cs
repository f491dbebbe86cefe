using System;
using System.IO;

namespace Oscill8.Gui
{
    /// <summary>
    /// Appends time-stamped lines to a log file; a verbosity of 0 or less writes nothing
    /// </summary>
    public class Logger
    {
        readonly StreamWriter writer;
        public int Verbosity;

        public Logger(int verbosity, string file)
        {
            Verbosity = verbosity;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // AutoFlush: each line reaches the file at once, even when the process ends without Abort.
            writer = new StreamWriter(file, true) { AutoFlush = true };
        }

        public void Message(string message)
        {
            if (Verbosity > 0)
                lock (writer)
                    writer.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + message);
        }

        public void Abort()
        {
            lock (writer)
                writer.Close();
        }
    }
}
