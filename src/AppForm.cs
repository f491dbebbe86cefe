using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Oscill8.Gui
{
    /// <summary>
    /// Main window: creates the workspace of a model and lists the model's state variables
    /// </summary>
    public class AppForm : Form
    {
        readonly ListBox stateVariables = new ListBox { Dock = DockStyle.Fill };

        public AppForm(string[] args)
        {
            Text = "Oscill8";
            Controls.Add(stateVariables);
            // The handle lets SBW threads hand work to this window before it is shown.
            CreateHandle();
            if (Utils.WorkspaceSettings.InputFile != null)
                CreateWorkspaceAndLoad(File.ReadAllText(Utils.WorkspaceSettings.InputFile));
        }

        public void SBWCreateWorkspaceAndLoad(string sbml)
        {
            Invoke(new Action<string>(CreateWorkspaceAndLoad), sbml);
        }

        /// <summary>
        /// The workspace folder caches the model as &lt;model id&gt;.xml; a cached model is kept,
        /// and loaded, unless Overwrite is set.
        /// </summary>
        void CreateWorkspaceAndLoad(string sbml)
        {
            XmlElement model = ModelOf(sbml);
            string dir = Utils.WorkspaceSettings.Directory ?? "wscache";
            string file = Path.Combine(dir, model.GetAttribute("id") + ".xml");
            Directory.CreateDirectory(dir);
            if (Utils.WorkspaceSettings.Overwrite || !File.Exists(file))
                File.WriteAllText(file, sbml);
            else
                model = ModelOf(File.ReadAllText(file));
            Text = "Oscill8 - " + model.GetAttribute("id");
            stateVariables.Items.Clear();
            foreach (XmlElement species in model.GetElementsByTagName("species", "*"))
            {
                string value = species.GetAttribute("initialConcentration");
                if (value == "")
                    value = species.GetAttribute("initialAmount");
                double initial;
                if (!Utils.WorkspaceSettings.PosSVs || double.TryParse(value,
                        NumberStyles.Float, CultureInfo.InvariantCulture, out initial) && initial > 0)
                    stateVariables.Items.Add(species.GetAttribute("id") + " = " + value);
            }
            Utils.Log.Message("workspace " + Path.GetFullPath(file) + ": " +
                stateVariables.Items.Count + " state variables loaded");
        }

        /// <summary>SBML levels 2 and 3 differ in namespace: elements are matched by local name.</summary>
        static XmlElement ModelOf(string sbml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sbml);
            return (XmlElement)doc.GetElementsByTagName("model", "*")[0] ??
                throw new XmlException("no SBML model in the text");
        }
    }
}
