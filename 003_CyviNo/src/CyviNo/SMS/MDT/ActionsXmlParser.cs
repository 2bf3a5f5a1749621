/*
 * Loads an XML file of action definitions so that plug-in action blocks can be found, removed,
 * appended and read back, then writes the result out again. Open must run first, because Document
 * stays null until it loads a file. Each block is a start comment, a divider action, one action
 * element holding child elements and Property elements, and an end comment. The Add methods append
 * such a block to the root, the Remove methods find it again by its marker comments, and the
 * getters read Property defaults from it.
 */
namespace CyviNo.SMS.MDT
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml;

	public class ActionsXmlParser
	{
		public XmlDocument Document { get; private set; }

		public ActionsXmlParser() { }

		public void Open(string filePath)
		{
			FileInfo file = new FileInfo(filePath);
			// The existence check runs before a new document is created, so a missing file leaves
			// any previously loaded Document untouched.
			if(!file.Exists)
				throw new FileNotFoundException(filePath);

			Document = new XmlDocument();
			Document.PreserveWhitespace = false;
			Document.Load(filePath);
		}

		public void Save(string filePath)
		{
			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
			xmlWriterSettings.Encoding = Encoding.UTF8;
			xmlWriterSettings.Indent = true;
			xmlWriterSettings.IndentChars = "\t";
			xmlWriterSettings.NewLineChars = "\n";

			using(XmlWriter writer = XmlWriter.Create(filePath, xmlWriterSettings))
				Document.Save(writer);
		}

		/// <summary>
		/// Both Remove methods pass the exact marker texts that the matching Add method writes; a
		/// marker with different spacing or case will not match.
		/// </summary>
		public void RemovePluginV1Elements() { RemoveElementsBetweenComments("Begin CALVENIX Additions", "End CALVENIX Additions"); }

		public void RemovePluginV2Elements() { RemoveElementsBetweenComments("START Universal Imaging Utility Plug-in v2", "END Universal Imaging Utility Plug-in v2"); }

		public XmlElement CreateElement(string name, string innerText)
		{
			XmlElement element = Document.CreateElement(name);

			if(!string.IsNullOrEmpty(innerText))
				element.InnerText = innerText;

			return element;
		}

		public XmlElement CreateDividerElement()
		{
			XmlElement element = Document.CreateElement("action");
			element.SetAttribute("divider", "true");

			return element;
		}

		public XmlElement CreatePropertyElement(string type, string name, string defaultValue)
		{
			XmlElement element = Document.CreateElement("Property");
			element.SetAttribute("type", type);
			element.SetAttribute("name", name);

			// A null or empty default leaves out the default attribute entirely rather than
			// writing an empty one.
			if(!string.IsNullOrEmpty(defaultValue))
				element.SetAttribute("default", defaultValue);

			return element;
		}

		public void RemoveElementsBetweenComments(string startingComment, string endingComment)
		{
			List<XmlNode> nodes = new List<XmlNode>();

			// The XPath only visits comments that are direct children of an actions element, so
			// the section comments nested inside an action are never taken as markers.
			foreach(XmlNode node in Document.SelectNodes("//actions/comment()")) {
				// The match is an exact, case-sensitive comparison. Nodes are collected first and
				// removed in a second pass, because removing them during the walk would break the
				// NextSibling chain.
				if(node.Value.Equals(startingComment)) {
					nodes.Add(node);
					XmlNode currentNode = node.NextSibling;

					// Loop down until we reach the next comment
					while(currentNode.NodeType != XmlNodeType.Comment) {
						nodes.Add(currentNode);
						currentNode = currentNode.NextSibling;
					}

					// The closing comment is removed only if its text is the expected end marker;
					// otherwise the nodes before it are still removed, but that comment stays.
					if(currentNode.Value.Equals(endingComment))
						nodes.Add(currentNode);
				}
			}

			foreach(XmlNode node in nodes)
				node.ParentNode.RemoveChild(node);
		}

		/// <summary>
		/// Gets the Universal Imaging Utility plug-in license key.
		/// </summary>
		public string GetPluginV2LicenseKey()
		{
			string licenseKey = string.Empty;

			try {
				// If no Property with this name has a default, SelectSingleNode returns null and
				// reading Value throws; the empty catch turns that into an empty-string result.
				XmlNode licenseNode = Document.SelectSingleNode("//actions/action/Property[@name = 'CALVENIX_LicenseKey']/@default");
				licenseKey = licenseNode.Value;
			} catch(Exception) { }

			return licenseKey;
		}

		/// <summary>
		/// Gets the Universal Imaging Utility plug-in schema version.
		/// </summary>
		public int GetPluginV2SchemaVersion()
		{
			int schemaVersion = 0;

			try {
				XmlNode schemaVersionNode = Document.SelectSingleNode("//actions/action/Property[@name = 'CALVENIX_SchemaVersion']/@default");
				// Stays 0 when the node is missing (via the catch) or when the text is not an
				// integer (TryParse sets 0); for a block written by AddPluginV2Elements it returns
				// 4.
				int.TryParse(schemaVersionNode.Value, out schemaVersion);
			} catch(Exception) { }

			return schemaVersion;
		}

		public void AddPluginV1Elements()
		{
			// The block is appended as the last children of the root element, so
			// RemoveElementsBetweenComments finds it only when the root is an actions element.
			Document.DocumentElement.AppendChild(Document.CreateComment("Begin CALVENIX Additions"));
			Document.DocumentElement.AppendChild(CreateDividerElement());

			XmlElement element = Document.CreateElement("action");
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
			Document.DocumentElement.AppendChild(Document.CreateComment("START Universal Imaging Utility Plug-in v2"));
			Document.DocumentElement.AppendChild(CreateDividerElement());

			XmlElement element = Document.CreateElement("action");
			element.AppendChild(CreateElement("Category", "Universal Imaging Utility"));
			element.AppendChild(CreateElement("Name", "CALVENIX Deployment Configuration"));
			element.AppendChild(CreateElement("Type", "CALVENIX"));
			element.AppendChild(CreateElement("Assembly", "uiusms"));
			element.AppendChild(CreateElement("Class", "UIUSMS.MDT.TaskSequenceActionControl_DeploymentConfiguration"));

			element.AppendChild(Document.CreateComment("SMS Properties"));
			element.AppendChild(CreatePropertyElement("string", "SupportedEnvironment", "WinPE")); // WinPE if user is only running CALVENIX from ConfigMgr TS, WinPEandFullOS if WinPE and Normal user is executing CALVENIX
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
			// A null or empty licenseKey leaves this Property without a default, so
			// GetPluginV2LicenseKey later returns an empty string.
			element.AppendChild(CreatePropertyElement("string", "CALVENIX_LicenseKey", licenseKey));
			element.AppendChild(CreatePropertyElement("boolean", "CALVENIX_SignedDriversOnly", "true"));
			element.AppendChild(CreatePropertyElement("string", "CALVENIX_AdvancedSwitches", null));

			Document.DocumentElement.AppendChild(element);
			Document.DocumentElement.AppendChild(Document.CreateComment("END Universal Imaging Utility Plug-in v2"));
		}
	}
}
