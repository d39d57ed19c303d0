/*
 * A grid text cell that edits its string value through a masked text box editing control and
 * carries a mask string that survives cloning. InitializeEditingControl copies the cell's value
 * into the control's text, using an empty string for null or DBNull. DetachEditingControl clears
 * the box's undo history before the base detaches it.
 */
using System;
using System.Windows.Forms;

namespace SELRABEX.UI
{
    public class DataGridViewMaskedTextBoxCell : DataGridViewTextBoxCell
    {
        string mask_ = "";        

        public DataGridViewMaskedTextBoxCell()
            : base()
        {
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Mono's text box cell puts its own text box in place of the EditType control; its
            // base only checks the grid, so under Mono the call is left out.
            if (Type.GetType("Mono.Runtime") == null)
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            // The 'as' cast yields null when the grid's current editing control is of another
            // type, and the text is then left untouched.
            global::UI.DataGridViewMaskedTextBoxControl ctl = DataGridView.EditingControl as global::UI.DataGridViewMaskedTextBoxControl;
            if (ctl != null)
            {
                // Both null and DBNull fall back to DefaultNewRowValue, so the control is never
                // given a null text.
                if (Value == null || Value is DBNull)
                    ctl.Text = (string)DefaultNewRowValue;
                else
                    ctl.Text = (string)Value;
            }
        }
        
        public override Type EditType
        {
            get
            {
                return typeof(global::UI.DataGridViewMaskedTextBoxControl);
            }
        }

        public override Type ValueType
        {
            get
            {
                return typeof(string);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return "";
            }
        }

        public string Mask
        {
            get
            {
                return mask_;
            }
            set
            {
                mask_ = value;
            }
        }

        public override object Clone()
        {
            // The base copy knows nothing of mask_, so the mask is carried over by hand; without
            // this, cloned cells such as those made from a column template would lose their mask.
            DataGridViewMaskedTextBoxCell ret = base.Clone() as DataGridViewMaskedTextBoxCell;
            ret.Mask = Mask;
            return ret;
        }

        public override void DetachEditingControl()
        {
            DataGridView dataGridView = this.DataGridView;
            // Detaching when no grid or no active editing control exists throws
            // InvalidOperationException.
            if (dataGridView == null || dataGridView.EditingControl == null)
            {
                throw new InvalidOperationException();
            }

            MaskedTextBox control = dataGridView.EditingControl as MaskedTextBox;
            if (control != null)
            {
                // The grid reuses its editing control, so clearing undo keeps one cell's edit
                // history from being undone inside the next cell.
                control.ClearUndo();
            }

            base.DetachEditingControl();
        }
    }
}
