/*
 * Holds process-wide static state that the entry point and the main window share: the logger, the
 * main window, and the workspace and init settings. TimeStamp and Oscill8Directory are fixed once,
 * when the class is first initialized. Log must be assigned before Error is called.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Oscill8.Gui
{
    /// <summary>
    /// Settings and helpers shared by the entry point and the main window
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The values are distinct bits, so a mode can combine them, for example 3 for both.
        /// </summary>
        [Flags]
        public enum commandLineArgs : uint { o8gui = 1, sbwInit = 2 }

        public class Workspace
        {
            public string InputFile, Directory;
            public bool Overwrite, PosSVs;
        }

        public class Init
        {
            public uint Mode, CorePort;
        }

        public static Logger Log;
        public static AppForm OscillGuiApp;
        public static Workspace WorkspaceSettings = new Workspace();
        public static Init InitSettings = new Init();
        public static readonly char DirSep = Path.DirectorySeparatorChar;
        /// <summary>
        /// One value per process, so every name built from it in a run matches.
        /// </summary>
        public static readonly string TimeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        public static readonly string Oscill8Directory =
            Path.GetDirectoryName(typeof(Utils).Assembly.Location);

        public static void Error(string message)
        {
            Log.Message("ERROR: " + message);
        }

        public static void ErrorBox(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
