/*
 * Narrows a dictionary grid to comments of one type, chosen in a drop-down placed in the first row
 * of the inherited layout. Changing the selection reloads the grid. LoadQuery filters rows by the
 * selected type's integer value, and InitValues writes that same value into new rows so they stay
 * inside the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    public class CommentsForm : DictionaryForm
    {
        ComboBox cobTypes_ = null;

        public CommentsForm(DataModel.TableFormat f)
            : base(f)
        {
            cobTypes_ = new ComboBox();
            cobTypes_.DropDownStyle = ComboBoxStyle.DropDownList;
            cobTypes_.Dock = DockStyle.Fill;
            cobTypes_.ValueMember = "Key";
            cobTypes_.DisplayMember = "Value";
            foreach (KeyValuePair<DataModel.Comment.Type, string> t in DataModel.Comment.Types)
            {
                cobTypes_.Items.Add(t);
            }
            // Selecting index 0 ensures SelectedItem is non-null before LoadQuery or InitValues
            // read it; Comment.Types must hold at least one entry, or setting the index throws.
            cobTypes_.SelectedIndex = 0;

            // The handler is attached after the initial index is set, so construction does not
            // trigger a refresh.
            cobTypes_.SelectedIndexChanged += new EventHandler(cobTypes__changed);

            TableLayout.Controls.Add(cobTypes_, 0, 0);

            TableLayout.RowStyles[0].SizeType = SizeType.AutoSize;        
        }

        void cobTypes__changed(object sender, EventArgs e)
        {
            RefreshDictionary();
        }

        protected override string LoadQuery(DataModel.TableFormat format)
        {
            KeyValuePair<DataModel.Comment.Type, string> item = (KeyValuePair<DataModel.Comment.Type, string>)cobTypes_.SelectedItem;
            // The enum key is written as its integer, e.g. a key whose value is 2 gives "where
            // type= 2".
            return string.Format("select * from {0} where type= {1}", format.Name, (int)item.Key);
        }

        public override void InitValues(int row)
        {
            KeyValuePair<DataModel.Comment.Type, string> item = (KeyValuePair<DataModel.Comment.Type, string>)cobTypes_.SelectedItem;
            Grid.Rows[row].Cells["type"].Value = (int)item.Key;
        }
    }
}
