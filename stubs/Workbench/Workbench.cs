// STAND-IN: a plain host stand-in for the MDT Deployment Workbench's task-sequence step page
// (Microsoft.BDD.Workbench), which is not served anywhere. It holds only what the plug-in's MDT
// pages use: the page base class with its header boxes (type, name, description), the hidden
// "linkInfo" and "bannerPicture" children, the step's properties (PropertyManager), a validator,
// the dirty flag and ApplyChanges. The step's properties live in SmsPageData as text; the host
// (the example) fills them from Actions.xml and calls Apply as the Workbench's Apply button does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.BDD.Workbench
{
    /// <summary>The step's data the host hands to a page: its properties by name, as text.</summary>
    public class SmsPageData
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public enum ControlDataState
    {
        Invalid,
        Valid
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

        public bool BooleanValue
        {
            get { return bool.TryParse(StringValue, out bool value) && value; }
            set { StringValue = value ? "true" : "false"; }
        }
    }

    public class PropertyManager
    {
        private readonly SmsPageData data;

        internal PropertyManager(SmsPageData data) { this.data = data; }

        public PropertyValue this[string name] => new PropertyValue(data, name);
    }

    /// <summary>Checks the controls a page registers, each with its rule and message.</summary>
    public class ControlsValidator
    {
        private readonly List<Tuple<Control, Func<ControlDataState>, string>> controls = new List<Tuple<Control, Func<ControlDataState>, string>>();
        private readonly ErrorProvider errorProvider = new ErrorProvider();

        public void AddControl(Control control, Func<ControlDataState> validate, string message)
        {
            controls.Add(Tuple.Create(control, validate, message));
        }

        public bool AllControlsAreValid()
        {
            return controls.TrueForAll(c => c.Item2() == ControlDataState.Valid);
        }

        /// <summary>Marks each invalid control with its message; returns the first invalid one.</summary>
        public Control ValidateAll()
        {
            Control firstInvalid = null;
            foreach (var c in controls)
            {
                bool valid = c.Item2() == ControlDataState.Valid;
                errorProvider.SetError(c.Item1, valid ? string.Empty : c.Item3);
                if (!valid && firstInvalid == null) firstInvalid = c.Item1;
            }
            return firstInvalid;
        }
    }

    /// <summary>The page a task-sequence step shows in the Workbench.</summary>
    public class TaskSequenceActionControl : UserControl
    {
        protected TextBox txtParentActionType;
        protected TextBox txtParentActionName;
        protected TextBox txtParentActionDescription;

        public TaskSequenceActionControl() : this(new SmsPageData()) { }

        public TaskSequenceActionControl(SmsPageData data)
        {
            Data = data;
            PropertyManager = new PropertyManager(data);
            txtParentActionType = new TextBox { Name = "txtParentActionType", ReadOnly = true, Location = new Point(17, 10), Size = new Size(356, 20) };
            txtParentActionName = new TextBox { Name = "txtParentActionName", Location = new Point(17, 40), Size = new Size(356, 20), Text = PropertyManager["Name"].StringValue };
            txtParentActionDescription = new TextBox { Name = "txtParentActionDescription", Multiline = true, Location = new Point(17, 70), Size = new Size(356, 60), Text = PropertyManager["Description"].StringValue };
            Controls.Add(txtParentActionType);
            Controls.Add(txtParentActionName);
            Controls.Add(txtParentActionDescription);
            Controls.Add(new LinkLabel { Name = "linkInfo", Text = "More information", Location = new Point(17, 470), AutoSize = true });
            Controls.Add(new PictureBox { Name = "bannerPicture", Location = new Point(0, 490), Size = new Size(398, 10) });
            Size = new Size(400, 500);
        }

        public SmsPageData Data { get; }

        public PropertyManager PropertyManager { get; }

        public ControlsValidator ControlsValidator { get; } = new ControlsValidator();

        public bool Initialized { get; set; }

        /// <summary>Whether the page has changes to apply; the Workbench enables Apply by it.</summary>
        public bool IsDirty { get; private set; }

        public void SetDirtyFlag(bool dirty) { IsDirty = dirty; }

        /// <summary>
        /// Stores the header's name and description; refuses (with the first invalid control) while
        /// a registered control is invalid.
        /// </summary>
        protected virtual bool ApplyChanges(out Control errorControl, out bool showError)
        {
            errorControl = ControlsValidator.ValidateAll();
            showError = errorControl != null;
            if (showError) return false;
            PropertyManager["Name"].StringValue = txtParentActionName.Text;
            PropertyManager["Description"].StringValue = txtParentActionDescription.Text;
            return true;
        }

        /// <summary>What the Workbench's Apply button does.</summary>
        public bool Apply()
        {
            return ApplyChanges(out Control errorControl, out bool showError);
        }
    }
}
