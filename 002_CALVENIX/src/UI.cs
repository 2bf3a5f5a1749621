/*
 * Binds a control's Enabled property to Controller.Instance.IsBusy, either directly or negated,
 * and supplies a converter that shows expandable objects with blank text.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;

namespace CALVENIX
{
    public static class UI
    {
        public static void SetIsBusyEnabledBinding(Control control)
        {
            // Enabled follows IsBusy directly, so the control is usable only while busy; Never
            // stops changes flowing back into IsBusy.
            Binding b = new Binding("Enabled", Controller.Instance, "IsBusy", false, DataSourceUpdateMode.Never);
            control.DataBindings.Add(b);
        }
        public static void SetIsBusyDisabledBinding(Control control)
        {
            Binding b = new Binding("Enabled", Controller.Instance, "IsBusy", false, DataSourceUpdateMode.Never);
            // Format inverts the value, so the control is enabled only while the controller is not
            // busy.
            b.Format += (sender, e) => { e.Value = !((bool)e.Value); };
            control.DataBindings.Add(b);
        }

        internal class EmptyStringPropertyGridConverter : ExpandableObjectConverter
        {
            /// <summary>
            /// Every value displays as an empty string while still expanding.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) { return string.Empty; }
        }
    }
}
