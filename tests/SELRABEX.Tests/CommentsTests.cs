/*
 * Drives the comment dictionary form and a masked-text grid cell against the shared database.
 * Texts reads what the grid shows and Table reads what the comments table holds. AddRow types into
 * the grid's new row the way a user would. The first test compares grid and table after switching
 * types and after closing; the second edits masked cells directly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SELRABEX.UI;
using Xunit;

public class CommentsTests
{
    static string[] Texts(DictionaryForm f)
    {
        // The new-row placeholder is skipped because its cell value is null, and ToString would
        // throw on it.
        return f.Grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["text"].Value.ToString()).ToArray();
    }

    static string Table()
    {
        // Each row becomes its type and text, ordered by id: seeded row 2 reads "1 Moved".
        return Db.Scalar("select group_concat(type, ' ', text order by id separator '; ') from comments").ToString();
    }

    static void AddRow(DictionaryForm f, string text)
    {
        // Editing starts on the placeholder row so that committing appends a real row; the asserts
        // fail the test if the grid refuses either step.
        f.Grid.CurrentCell = f.Grid.Rows[f.Grid.NewRowIndex].Cells["text"];
        Assert.True(f.Grid.BeginEdit(true));
        f.Grid.EditingControl.Text = text;
        Assert.True(f.Grid.EndEdit());
    }

    [Fact]
    public void CommentsListedByTypeAndSaved()
    {
        Db.Exec("delete from comments; insert into comments (id, type, text) values (1, 1, 'Not at home'), (2, 1, 'Moved'), (3, 2, 'Vitals taken')");
        CommentsForm f = new CommentsForm(DataModel.Comment.Format);
        f.Show();
        Assert.Equal(new[] { "Not at home", "Moved" }, Texts(f));

        f.Grid.Rows[0].Cells["text"].Value = "Not at home (called)";
        // Removing "Moved" must delete id 2, which the table check below no longer lists.
        f.Grid.Rows.RemoveAt(1);
        AddRow(f, "Late start");
        // Choosing another type writes the rows shown, then lists the other type's.
        ComboBox types = (ComboBox)f.TableLayout.GetControlFromPosition(0, 0);
        types.SelectedIndex = 1;
        Assert.Equal(new[] { "Vitals taken" }, Texts(f));
        Assert.Equal("1 Not at home (called); 2 Vitals taken; 1 Late start", Table());

        AddRow(f, "Blood pressure high");
        // The row added while type 2 was shown is saved with type 2 on close.
        f.Close();
        Assert.Equal("1 Not at home (called); 2 Vitals taken; 1 Late start; 2 Blood pressure high", Table());
    }

    [Fact]
    public void MaskedCellEditsThroughTheCellsMask()
    {
        Form f = new Form();
        DataGridView grid = new DataGridView();
        grid.Columns.Add(new DataGridViewColumn(new DataGridViewMaskedTextBoxCell { Mask = "000-00-0000" }));
        grid.Rows.Add();
        grid.Rows.Add();
        // A database null checks that an empty cell opens with no mask positions filled.
        grid.Rows[1].Cells[0].Value = DBNull.Value;
        f.Controls.Add(grid);
        f.Show();

        grid.CurrentCell = grid.Rows[0].Cells[0];
        Assert.True(grid.BeginEdit(true));
        UI.DataGridViewMaskedTextBoxControl ctl = Assert.IsType<UI.DataGridViewMaskedTextBoxControl>(grid.EditingControl);
        Assert.Equal("000-00-0000", ctl.Mask);
        Assert.Equal(0, ctl.MaskedTextProvider.AssignedEditPositionCount);
        ctl.Text = "123456789";
        Assert.True(grid.EndEdit());
        // The typed digits fill the mask, and the literals are kept in the value: 123456789
        // becomes 123-45-6789.
        Assert.Equal("123-45-6789", grid.Rows[0].Cells[0].Value);

        grid.CurrentCell = grid.Rows[1].Cells[0];
        Assert.True(grid.BeginEdit(true));
        ctl = (UI.DataGridViewMaskedTextBoxControl)grid.EditingControl;
        Assert.Equal(0, ctl.MaskedTextProvider.AssignedEditPositionCount);
        Assert.True(grid.EndEdit());
        Assert.Equal("", grid.Rows[1].Cells[0].Value);
        f.Close();
    }
}
