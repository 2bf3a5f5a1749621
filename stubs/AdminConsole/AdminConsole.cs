// STAND-IN: a plain host stand-in for the Configuration Manager console's task sequence editor
// (Microsoft.ConfigurationManagement.AdminConsole and its TaskSequenceEditor part), which is not
// served anywhere. It holds only what the plug-in's SCCM pages use: the page base class with the
// step's properties (PropertyManager) and its ControlsInspector, the editor's header control, and
// SmsPageData, whose properties the host fills. IsComplete is what the editor reads to allow OK.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.ConfigurationManagement.AdminConsole
{
    /// <summary>The step's data the host hands to a page: its properties by name, as text.</summary>
    public class SmsPageData
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public enum ControlDataState
    {
        Incomplete,
        Complete
    }

    /// <summary>One property of the step.</summary>
    public class PropertyValue
    {
        private readonly SmsPageData data;
        private readonly string name;

        internal PropertyValue(SmsPageData data, string name)
        {
            this.data = data;
            this.name = name;
        }

        public string StringValue
        {
            get { return data.Properties.TryGetValue(name, out string value) ? value ?? string.Empty : string.Empty; }
            set { data.Properties[name] = value ?? string.Empty; }
        }
    }

    public class PropertyManager
    {
        private readonly SmsPageData data;

        internal PropertyManager(SmsPageData data) { this.data = data; }

        public PropertyValue this[string name] => new PropertyValue(data, name);
    }

    /// <summary>Checks the controls a page registers, each with its rule and message.</summary>
    public class ControlsInspector
    {
        private readonly List<Tuple<Control, Func<ControlDataState>, string>> controls = new List<Tuple<Control, Func<ControlDataState>, string>>();

        public void AddControl(Control control, Func<ControlDataState> inspect, string message)
        {
            controls.Add(Tuple.Create(control, inspect, message));
        }

        /// <summary>The messages of the controls that are incomplete.</summary>
        public List<string> IncompleteMessages()
        {
            return controls.FindAll(c => c.Item2() != ControlDataState.Complete).ConvertAll(c => c.Item3);
        }
    }

    /// <summary>The page a task-sequence step shows in the task sequence editor.</summary>
    public class SmsOsdEditorPageControl : UserControl
    {
        public SmsOsdEditorPageControl(SmsPageData data)
        {
            Data = data;
            PropertyManager = new PropertyManager(data);
            Size = new Size(380, 360);
        }

        public SmsPageData Data { get; }

        public PropertyManager PropertyManager { get; }

        public ControlsInspector ControlsInspector { get; } = new ControlsInspector();

        /// <summary>Whether every registered control is complete; the editor allows OK by it.</summary>
        public bool IsComplete => ControlsInspector.IncompleteMessages().Count == 0;

        /// <summary>The editor calls this once the page is shown.</summary>
        public virtual void InitializePageControl() { }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.TaskSequenceEditor
{
    public enum TseHeaderControlType
    {
        ActionTaskSequence,
        GroupTaskSequence
    }

    /// <summary>The editor's header of a step: its type, name and description.</summary>
    public class TaskSequenceEditorHeaderControl : UserControl
    {
        private readonly Label typeLabel = new Label { Location = new Point(3, 3), AutoSize = true };
        private readonly TextBox nameBox = new TextBox { Name = "nameBox", Location = new Point(90, 28), Width = 280 };
        private readonly TextBox descriptionBox = new TextBox { Name = "descriptionBox", Location = new Point(90, 56), Width = 280, Height = 44, Multiline = true };

        public TaskSequenceEditorHeaderControl()
        {
            Controls.Add(typeLabel);
            Controls.Add(new Label { Text = "Name:", Location = new Point(3, 31), AutoSize = true });
            Controls.Add(nameBox);
            Controls.Add(new Label { Text = "Description:", Location = new Point(3, 59), AutoSize = true });
            Controls.Add(descriptionBox);
            nameBox.TextChanged += (sender, e) => NameTextChanged?.Invoke(this, e);
            descriptionBox.TextChanged += (sender, e) => DescriptionTextChanged?.Invoke(this, e);
        }

        public event EventHandler NameTextChanged;
        public event EventHandler DescriptionTextChanged;

        public TseHeaderControlType ControlType { get; set; }
        public bool ValidateType { get; set; }

        public string TypeText { get { return (string)typeLabel.Tag ?? string.Empty; } set { typeLabel.Tag = value; typeLabel.Text = "Type: " + value; } }
        public string NameText { get { return nameBox.Text; } set { nameBox.Text = value; } }
        public string DescriptionText { get { return descriptionBox.Text; } set { descriptionBox.Text = value; } }
    }
}
