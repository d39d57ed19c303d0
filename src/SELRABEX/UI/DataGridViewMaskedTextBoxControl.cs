using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// The editing control of SELRABEX.UI.DataGridViewMaskedTextBoxCell: a MaskedTextBox that edits
    /// with the mask of the cell being edited.
    /// </summary>
    public class DataGridViewMaskedTextBoxControl : MaskedTextBox, IDataGridViewEditingControl
    {
        DataGridView grid_ = null;
        int row_ = -1;
        bool changed_ = false;

        /// <summary>
        /// The cell sets only the text, so the mask of the grid's current cell is taken first and
        /// the text goes through it. The grid may not be handed over yet; the control then sits in
        /// it already.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                DataGridView grid = grid_;
                for (Control c = Parent; grid == null && c != null; c = c.Parent)
                    grid = c as DataGridView;
                SELRABEX.UI.DataGridViewMaskedTextBoxCell cell = grid == null ? null : grid.CurrentCell as SELRABEX.UI.DataGridViewMaskedTextBoxCell;
                if (cell != null && Mask != cell.Mask)
                    Mask = cell.Mask;
                base.Text = value;
            }
        }

        public DataGridView EditingControlDataGridView
        {
            get { return grid_; }
            set { grid_ = value; }
        }

        public object EditingControlFormattedValue
        {
            get { return GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting); }
            set { Text = value as string; }
        }

        public int EditingControlRowIndex
        {
            get { return row_; }
            set { row_ = value; }
        }

        public bool EditingControlValueChanged
        {
            get { return changed_; }
            set { changed_ = value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursor; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle style)
        {
            Font = style.Font;
            ForeColor = style.ForeColor;
            BackColor = style.BackColor;
        }

        /// <summary>
        /// Keeps the keys that move within the text; the others go to the grid when it wants them.
        /// </summary>
        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Delete:
                    return true;
                default:
                    return !dataGridViewWantsInputKey;
            }
        }

        /// <summary>
        /// The text with the mask's literals, or empty when nothing is entered, so that a cell
        /// left empty does not take the bare literals.
        /// </summary>
        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            MaskedTextProvider provider = MaskedTextProvider;
            return provider != null && provider.AssignedEditPositionCount == 0 ? "" : Text;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
                SelectAll();
        }

        /// <summary>
        /// Tells the grid the cell is dirty, so the edited text is taken as the cell's value.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            changed_ = true;
            if (grid_ != null)
                grid_.NotifyCurrentCellDirty(true);
        }
    }
}
