/*
 * Reads, edits and writes an XML file of task-sequence action definitions. Open loads it into
 * Document, every other member reads or changes that tree, and Save writes it back out. Each
 * plug-in block is appended to the root between a pair of marker comments, and the Remove methods
 * look for those same markers to delete the block. Calling a Remove method before the matching Add
 * keeps a single copy of the block. The two getters read values that AddPluginV2Elements writes,
 * and return empty or zero when they are absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CyviNo.SMS.MDT
{
    public class ActionsXmlParser
    {
        /// <summary>
        /// Holds the loaded tree; it stays null until Open runs, so every other member needs Open
        /// to have been called first.
        /// </summary>
        public XmlDocument Document { get; private set; }

        public ActionsXmlParser()
        {
        }

        public void Open(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            // Checks existence up front so a missing path fails with a FileNotFoundException whose
            // message is the path, before Document is touched.
            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(filePath);
            }

            // Document is replaced before Load, so if Load throws on malformed XML the property is
            // left holding a new, empty document.
            Document = new XmlDocument();
            // Dropping whitespace-only nodes on load lets Save re-indent the tree without old
            // spacing mixed into the new.
            Document.PreserveWhitespace = false;
            Document.Load(filePath);
        }

        public void Save(string filePath)
        {
            // Output is UTF-8 and tab-indented, with \n line endings whatever the platform's
            // default newline is.
            var settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "\t";
            settings.NewLineChars = "\n";

            using (var xmlw = XmlWriter.Create(filePath, settings))
            {
                Document.Save(xmlw);
            }
        }

        public void RemovePluginV1Elements()
        {
            // These strings must match the comments AddPluginV1Elements writes, or the block will
            // not be found.
            RemoveElementsBetweenComments("Begin CALVENIX Additions", "End CALVENIX Additions");
        }

        public void RemovePluginV2Elements()
        {
            RemoveElementsBetweenComments("START Universal Imaging Utility Plug-in v2", "END Universal Imaging Utility Plug-in v2");
        }

        public XmlElement CreateElement(string name, string innerText)
        {
            var element = Document.CreateElement(name);

            // Null or empty text leaves the element with no text child, so it is written as an
            // empty element.
            if (!string.IsNullOrEmpty(innerText)) { element.InnerText = innerText; }

            return element;
        }

        public XmlElement CreateDividerElement()
        {
            var element = Document.CreateElement("action");
            element.SetAttribute("divider", "true");
            return element;
        }

        public XmlElement CreatePropertyElement(string type, string name, string defaultValue)
        {
            var element = Document.CreateElement("Property");
            element.SetAttribute("type", type);
            element.SetAttribute("name", name);
            // A null or empty default leaves out the attribute, so CreatePropertyElement("string",
            // "CommandLine", null) yields only the type and name attributes.
            if (!string.IsNullOrEmpty(defaultValue)) { element.SetAttribute("default", defaultValue); }
            return element;
        }

        /// <summary>
        /// Removes all of the XML elements in between two comments.
        /// </summary>
        public void RemoveElementsBetweenComments(string startingComment, string endingComment)
        {
            // Nodes are gathered first and removed after the scan, so the comment list and the
            // sibling walk run over an unchanged tree.
            var removeNodes = new List<XmlNode>();

            // Only comments that are direct children of an actions element are considered.
            var commentNodes = Document.SelectNodes("//actions/comment()");

            foreach (XmlNode node in commentNodes)
            {
                if (node.Value.Equals(startingComment))
                {
                    removeNodes.Add(node);

                    var nextSibling = node.NextSibling;

                    // Every sibling up to the next comment is marked, whatever that comment says;
                    // comments inside an action element are not siblings here, so they do not end
                    // the walk.
                    while (nextSibling.NodeType != XmlNodeType.Comment)
                    {
                        removeNodes.Add(nextSibling);
                        nextSibling = nextSibling.NextSibling;
                    }

                    // The closing comment is removed only if it matches endingComment; the nodes
                    // before it are removed either way.
                    if (nextSibling.Value.Equals(endingComment))
                    {
                        removeNodes.Add(nextSibling);
                    }
                }
            }

            foreach (XmlNode node in removeNodes) { node.ParentNode.RemoveChild(node); }
        }

        public string GetPluginV2LicenseKey()
        {
            var licenseKey = string.Empty;

            try
            {
                // If the property or its default attribute is missing, SelectSingleNode returns
                // null, the Value access throws, and the empty string is returned.
                licenseKey = Document.SelectSingleNode("//actions/action/Property[@name = 'CALVENIX_LicenseKey']/@default").Value;
            }
            catch (Exception)
            {
            }

            return licenseKey;
        }

        public int GetPluginV2SchemaVersion()
        {
            var schemaVersion = 0;

            try
            {
                // A missing node lands in the catch and keeps 0, and TryParse sets 0 on
                // non-numeric text; a block written by AddPluginV2Elements yields 4.
                int.TryParse(Document.SelectSingleNode("//actions/action/Property[@name = 'CALVENIX_SchemaVersion']/@default").Value, out schemaVersion);
            }
            catch (Exception)
            {
            }

            return schemaVersion;
        }

        public void AddPluginV1Elements()
        {
            // Appends after the root's existing children; the marker comments bracket the divider
            // and the action so RemovePluginV1Elements can find them.
            Document.DocumentElement.AppendChild(Document.CreateComment("Begin CALVENIX Additions"));
            Document.DocumentElement.AppendChild(CreateDividerElement());

            var element = Document.CreateElement("action");
            element.AppendChild(CreateElement("Category", "Universal Imaging Utility"));
            element.AppendChild(CreateElement("Name", "CALVENIX Machine Configuration"));
            element.AppendChild(CreateElement("Type", "SMS_TaskSequence_RunCalvenixMachineConfigurationAction"));
            element.AppendChild(CreateElement("Assembly", "CalvenixMdt"));
            element.AppendChild(CreateElement("Class", "CalvenixSccm.Views.TaskSequences.Mdt.ActionRunCalvenixMachineConfig"));
            element.AppendChild(CreatePropertyElement("int", "version", "1"));
            element.AppendChild(CreatePropertyElement("string", "CommandLine", null));
            element.AppendChild(CreatePropertyElement("string", "WorkingDirectory", null));
            element.AppendChild(CreatePropertyElement("string", "SuccessCodes", "0 3010"));
            element.AppendChild(CreatePropertyElement("string", "PackageID", null));
            element.AppendChild(CreatePropertyElement("string", "RunAsUser", "false"));
            element.AppendChild(CreatePropertyElement("string", "SMSTSRunCommandLineUserName", null));
            element.AppendChild(CreatePropertyElement("string", "SMSTSRunCommandLineUserPassword", null));
            element.AppendChild(CreatePropertyElement("boolean", "LoadProfile", "false"));
            element.AppendChild(CreatePropertyElement("string", "SupportedEnvironment", "WinPEandFullOS"));
            element.AppendChild(CreatePropertyElement("string", "CalvenixRepositoryDirectory", null));
            element.AppendChild(CreatePropertyElement("boolean", "SignedDriversOnly", "false"));
            element.AppendChild(CreatePropertyElement("string", "ExtCmdLine", null));

            Document.DocumentElement.AppendChild(element);
            Document.DocumentElement.AppendChild(Document.CreateComment("End CALVENIX Additions"));
        }

        public void AddPluginV2Elements(string licenseKey)
        {
            // Same layout as the v1 block: start comment, divider, action, end comment, with
            // markers matching RemovePluginV2Elements.
            Document.DocumentElement.AppendChild(Document.CreateComment("START Universal Imaging Utility Plug-in v2"));
            Document.DocumentElement.AppendChild(CreateDividerElement());

            var element = Document.CreateElement("action");
            element.AppendChild(CreateElement("Category", "Universal Imaging Utility"));
            element.AppendChild(CreateElement("Name", "CALVENIX Deployment Configuration"));
            element.AppendChild(CreateElement("Type", "CALVENIX"));
            element.AppendChild(CreateElement("Assembly", "uiusms"));
            element.AppendChild(CreateElement("Class", "UIUSMS.MDT.TaskSequenceActionControl_DeploymentConfiguration"));

            // These comments sit inside the action element, so they are not siblings of the marker
            // comments and do not stop the removal walk.
            element.AppendChild(Document.CreateComment("SMS Properties"));
            element.AppendChild(CreatePropertyElement("string", "SupportedEnvironment", "WinPE"));
            element.AppendChild(CreatePropertyElement("string", "SuccessCodes", "0 3010"));
            element.AppendChild(CreatePropertyElement("string", "CommandLine", null));

            element.AppendChild(Document.CreateComment("MDT Properties"));
            element.AppendChild(CreatePropertyElement("string", "RunAsUser", "false"));
            element.AppendChild(CreatePropertyElement("string", "SMSTSRunCommandLineUserName", null));
            element.AppendChild(CreatePropertyElement("string", "SMSTSRunCommandLineUserPassword", null));

            element.AppendChild(Document.CreateComment("CALVENIX MDT Properties"));
            element.AppendChild(CreatePropertyElement("string", "CALVENIX_RepositoryPath", null));

            element.AppendChild(Document.CreateComment("CALVENIX Properties"));
            element.AppendChild(CreatePropertyElement("int", "CALVENIX_SchemaVersion", "4"));
            // A null or empty licenseKey leaves out the default attribute, so
            // GetPluginV2LicenseKey then returns the empty string.
            element.AppendChild(CreatePropertyElement("string", "CALVENIX_LicenseKey", licenseKey));
            element.AppendChild(CreatePropertyElement("boolean", "CALVENIX_SignedDriversOnly", "true"));
            element.AppendChild(CreatePropertyElement("string", "CALVENIX_AdvancedSwitches", null));

            Document.DocumentElement.AppendChild(element);
            Document.DocumentElement.AppendChild(Document.CreateComment("END Universal Imaging Utility Plug-in v2"));
        }
    }
}
