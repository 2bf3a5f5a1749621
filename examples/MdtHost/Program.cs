using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CyviNo.SMS.MDT;
using Microsoft.BDD.Workbench;

namespace MdtHost
{
    /// <summary>
    /// Does the Workbench's part for the plug-in: registers the step in an Actions.xml, reads the
    /// entry back, loads the page class it names (or the one given), shows it with the step's
    /// declared properties and prints them with the CommandLine on Apply.
    /// Usage: MdtHost [licence key] [page class]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string actionsXml = Path.Combine(Path.GetTempPath(), "Actions.xml");
            File.WriteAllText(actionsXml, "<actions></actions>");
            var parser = new ActionsXmlParser();
            parser.Open(actionsXml);
            parser.RemovePluginV2Elements();
            parser.AddPluginV2Elements(args.Length > 0 ? args[0] : null);
            parser.Save(actionsXml);
            Console.WriteLine($"Registered in {actionsXml} (schema version {parser.GetPluginV2SchemaVersion()})");

            var entry = (XmlElement)parser.Document.SelectSingleNode("//actions/action[Assembly]");
            var data = new SmsPageData();
            data.Properties["Name"] = entry["Name"].InnerText;
            foreach (XmlElement property in entry.SelectNodes("Property"))
                data.Properties[property.GetAttribute("name")] = property.GetAttribute("default");

            string className = args.Length > 1 ? args[1] : entry["Class"].InnerText;
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry["Assembly"].InnerText + ".dll"));
            var page = (TaskSequenceActionControl)Activator.CreateInstance(plugin.GetType(className, true), data);

            using (var window = new Form { Text = $"{entry["Category"].InnerText} - {className}" })
            {
                var apply = new Button { Text = "Apply", Dock = DockStyle.Bottom };
                apply.Click += (sender, e) =>
                {
                    Console.WriteLine(page.Apply() ? "Applied:" : "Not applied (the page is not valid):");
                    foreach (var property in data.Properties.OrderBy(p => p.Key))
                        Console.WriteLine($"  {property.Key} = {property.Value}");
                };
                page.Dock = DockStyle.Fill;
                window.ClientSize = new System.Drawing.Size(page.Width, page.Height + 30);
                window.Controls.Add(page);
                window.Controls.Add(apply);
                Application.Run(window);
            }
        }
    }
}
