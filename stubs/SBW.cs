// Stand-in for the Systems Biology Workbench (SBW): its C# library and its broker, which no
// registry serves. Only what Start.cs calls. The broker's registry is a text file per module,
// <local application data>/SBW/<uniqueName>.module; broker calls come from standard input, a
// line each: "<service> <method> <file>", the file's text handed to the method as its argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SBW
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HelpAttribute : Attribute
    {
        public readonly string Help;

        public HelpAttribute(string help)
        {
            Help = help;
        }
    }

    namespace LowLevel
    {
        public enum ModuleManagementType { MultipleMultiThread }
    }

    public class ModuleImplementation
    {
        readonly string uniqueName;
        string description;
        readonly Dictionary<string, object> services = new Dictionary<string, object>();

        public string CommandLine { get; set; }
        public event EventHandler ModuleShutdown;

        public ModuleImplementation(string uniqueName, string displayName,
            LowLevel.ModuleManagementType type, string help)
        {
            this.uniqueName = uniqueName;
            description = "module: " + uniqueName + "\ndisplayName: " + displayName +
                "\ntype: " + type + "\nhelp: " + help + "\n";
        }

        public void addService(string name, string displayName, string category, string help,
            ref object implementation)
        {
            services[name] = implementation;
            description += "service: " + name + "\n  displayName: " + displayName +
                "\n  category: " + category + "\n  help: " + help + "\n";
            foreach (MethodInfo method in implementation.GetType().GetMethods())
                foreach (HelpAttribute attribute in method.GetCustomAttributes(typeof(HelpAttribute), true))
                    description += "  method: " + method.Name + "\n    help: " + attribute.Help + "\n";
        }

        // Registers the module, or serves calls, each on a thread of its own, until input ends.
        public void EnableServices(string[] args)
        {
            if (args.Any(a => a == "-sbw" || a == "--sbw" || a == "-sbwregister" || a == "--sbwregister"))
            {
                string file = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), "SBW", uniqueName + ".module");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, description + "commandLine: " + CommandLine + "\n");
                Console.WriteLine(file);
                return;
            }
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string call = line;
                    new Thread(() => Console.WriteLine(Call(call))).Start();
                }
                ModuleShutdown?.Invoke(this, EventArgs.Empty);
            }) { IsBackground = true }.Start();
        }

        string Call(string line)
        {
            string[] call = line.Split(new[] { ' ' }, 3);
            object service;
            if (call.Length < 3)
                return "error: expected <service> <method> <file>: " + line;
            if (!services.TryGetValue(call[0], out service))
                return "error: unknown service: " + line;
            MethodInfo method = service.GetType().GetMethod(call[1], new[] { typeof(string) });
            if (method == null)
                return "error: unknown method: " + line;
            try
            {
                method.Invoke(service, new object[] { File.ReadAllText(call[2]) });
                return "done: " + line;
            }
            catch (Exception e)
            {
                return "error: " + e.GetBaseException().Message + ": " + line;
            }
        }
    }
}
