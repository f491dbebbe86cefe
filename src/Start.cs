/*
 * Starts the Oscill8 GUI. It creates the log, reads the command line into workspace and init
 * settings, builds the main form and runs the Windows Forms message loop. It can also register an
 * SBW module whose StartGUI service hands SBML text to that form through the shared
 * Utils.OscillGuiApp. With the register-only options, the process registers the module and exits
 * without creating the form. The log is created first and aborted last, whether the message loop
 * ends normally or an exception is caught.
 */
using System;
using System.IO;
using Oscill8.Gui;

namespace o8gui_exe
{
	/// <summary>
	/// Main entry point for the oscill8 GUI
	/// </summary>
	public class Start
	{
        /// <summary>
        /// Object registered as the implementation behind the StartGUI service in StartSBW.
        /// </summary>
        public class SBWFrontEnd
        {
            public SBWFrontEnd()
            {
            }

            /// <summary>
            /// Passes the SBML text to the form stored in Utils.OscillGuiApp, so that form must
            /// already exist when SBW calls this service.
            /// </summary>
            [SBW.Help("Starts Oscill8")]
            public void doAnalysis(string sbml)
            {

                Utils.OscillGuiApp.SBWCreateWorkspaceAndLoad(sbml);
                Utils.Log.Message("returning from doAnalysis");
            }
        }

        /// <summary>
        /// Registers this process as an SBW module, adds the StartGUI service and then enables
        /// services. Any exception here is reported through Utils.Error, and startup goes on
        /// without SBW.
        /// </summary>
        static void StartSBW(string[] args)
        {
            try
            {
                Object frontEnd = new SBWFrontEnd();
                SBW.ModuleImplementation sbwFrontEndModule =
                    new SBW.ModuleImplementation("Oscill8 GUI", "Oscill8 GUI",
                    SBW.LowLevel.ModuleManagementType.MultipleMultiThread,
                    "Implementation of the frontend for the Oscill GUI");
                sbwFrontEndModule.addService("StartGUI", "Oscill8 GUI",
                    "Analysis", "Implementation of StartGUI", ref frontEnd);

                // To make sure the interface is initialized even if started by another frontend
                sbwFrontEndModule.CommandLine = "\"" +
                    System.Reflection.Assembly.GetEntryAssembly().Location +
                    "\" -sbwmodule";

                // The shutdown handler is attached after services are enabled; when SBW shuts the
                // module down, the handler ends the process.
                sbwFrontEndModule.EnableServices(args);
                sbwFrontEndModule.ModuleShutdown +=
                    new System.EventHandler(sbwFrontEndModule_ModuleShutdown);
            }
            catch 
            {
                Utils.Error("OOOPS, SBW stuff didn't work!");
            }

        }

		// main
		[STAThread]
		static void Main(string[] args)
		{
            // log messages
            int log_verbosity = 5;              //maximum = verbose = maxData

            // The log goes to the per-user local application data folder, with a timestamp in its
            // file name so each run gets its own file.
            string log_directory = Environment.GetFolderPath(
                                    Environment.SpecialFolder.LocalApplicationData);
            Utils.Log = new Logger(log_verbosity, 
                                    log_directory+"/oscill8_"+Utils.TimeStamp+".log");
		    
		    try
		    {
                    #region parsing the command line
    if (args.Length > 0)
    {

        // A first argument that does not start with '-' is taken as the input file, and the
        // workspace cache becomes a "wscache" folder beside it. For example, "models/a.xml" gives
        // the full path of "models" plus DirSep plus "wscache".
        if (args[0][0] != '-')
        {
            Utils.WorkspaceSettings.InputFile = args[0];
            Utils.WorkspaceSettings.Directory = Path.GetDirectoryName(Path.GetFullPath(args[0]))
                    + Utils.DirSep + "wscache";
        }
        // Starts at 1 when args[0] was consumed as the input file, otherwise at 0.
        for (int i = (args[0][0] == '-' ? 0 : 1); i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-o":
                case "--overwrite":
                    // overwrite WS files
                    Utils.WorkspaceSettings.Overwrite = true;
                    break;
                case "-p":
                case "--possvs":
                    // only consider positive species
                    Utils.WorkspaceSettings.PosSVs = true;
                    break;
                case "-v":
                case "--verbose":
                    // Options taking a value read args[i + 1] and then skip it; a value-taking
                    // option given last throws and ends startup through the outer catch.
                    Utils.Log.Verbosity = int.Parse(args[i + 1]);
                    i++;
                    break;

                case "-d":
                case "--directory":
                    string dir = "";
                    // "." maps to a "wscache" folder relative to the current directory.
                    if (args[i + 1] == ".")
                        dir = "wscache";
                    else
                        dir = args[i + 1];
                    // Creates the folder and briefly changes into it to get its absolute path. The
                    // old working directory is then restored, so later relative paths still
                    // resolve as before.
                    Directory.CreateDirectory(dir);
                    string cd = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(dir);
                    Utils.WorkspaceSettings.Directory = Directory.GetCurrentDirectory();
                    Directory.SetCurrentDirectory(cd);
                    i++;
                    break;

                case "-m":
                    // Overrides any input file given first; whichever comes later on the command
                    // line wins.
                    Utils.WorkspaceSettings.InputFile = args[i + 1];
                    Utils.WorkspaceSettings.Directory =
                        Path.GetDirectoryName(Path.GetFullPath(args[i + 1]))
                                + Utils.DirSep + "wscache";
                    i++;
                    break;

                case "--mode":
                    // Replaces the whole mode value, so a later --mode clears bits set by an
                    // earlier -sbwmodule.
                    Utils.InitSettings.Mode = uint.Parse(args[i + 1]);
                    i++;
                    break;

                case "-c":
                case "--coreport":
                    Utils.InitSettings.CorePort = uint.Parse(args[i + 1]);
                    i++;
                    break;

                case "-sbwmodule":
                case "--sbwmodule":
                    // Sets the two bits that the check after the form is created tests together.
                    Utils.InitSettings.Mode |= (uint)Utils.commandLineArgs.o8gui |
                                               (uint)Utils.commandLineArgs.sbwInit;
                    break;

                case "-sbwregister":
                case "--sbwregister":
                case "-sbw":
                case "--sbw":
                    // Just registers the SBW module. This is expected to be started from
                    // another frontend.
                    StartSBW(args);
                    Environment.Exit(0);
                    break;

                default:
                    break;
            }
        }
                            }
                    #endregion
             
            if (!Directory.Exists(Utils.Oscill8Directory + "/log"))
                Directory.CreateDirectory(Utils.Oscill8Directory + "/log");
            // logging
            Utils.Log.Message("starting o8gui");
            Utils.Log.Message(Environment.OSVersion.ToString());
            Utils.Log.Message("We're not using Mono");
            // create main oscill app form
            Utils.OscillGuiApp = new AppForm(args);
            // StartSBW runs only when both bits are set, and only after AppForm exists, so
            // doAnalysis has a form to load into.
            if ((Utils.InitSettings.Mode & ((uint)
                Utils.commandLineArgs.o8gui | (uint)Utils.commandLineArgs.sbwInit)) ==
                ((uint)Utils.commandLineArgs.o8gui | (uint)Utils.commandLineArgs.sbwInit))
                StartSBW(args);
            // start app
            System.Windows.Forms.Application.EnableVisualStyles();
            // Blocks until the main form closes.
            System.Windows.Forms.Application.Run(Utils.OscillGuiApp);
		    }
            catch (Exception e)
            {
                // Exceptions from parsing or from the GUI are logged, not rethrown; execution then
                // falls through to closing the log.
                Utils.Log.Message("terminal exception not caught: " + e.Message);
                Utils.Log.Message("exiting");
            }
            try
            {
                // Runs on both the normal and the failure path. A failure here is shown in a
                // message box, since the log itself may be unusable.
                Utils.Log.Abort();
            }
            catch (Exception e)
            {
                Utils.ErrorBox("Couldn't abort the log facility (bad error): " + e.Message, "FATAL ERROR");
            }

		}

        static void sbwFrontEndModule_ModuleShutdown(object sender, EventArgs e)
        {
            // Ends the process with code 0 whenever SBW signals module shutdown, even if the form
            // is still open.
            System.Environment.Exit(0);
        }
	}
}
