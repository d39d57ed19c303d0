using System.Collections;
using System.Linq;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks for some of the items, ticked in a list that shows each by its displayMember: OK gives
    /// the ticked ones in Values.
    /// </summary>
    public class AskItemList : Form
    {
        private CheckedListBox list_ = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public AskItemList(object[] items, string valueMember, string displayMember)
        {
            Text = "Choose";
            Width = 300;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            list_.ValueMember = valueMember;
            list_.DisplayMember = displayMember;
            list_.Items.AddRange(items);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(list_);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Ticks these of the items.
        /// </summary>
        public void AddValues(object[] selected)
        {
            foreach (object item in selected)
            {
                int i = list_.Items.IndexOf(item);
                if (i >= 0) list_.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// The ticked items, in the list's order.
        /// </summary>
        public IEnumerable Values
        {
            get { return list_.CheckedItems.Cast<object>().ToList(); }
        }
    }
}
