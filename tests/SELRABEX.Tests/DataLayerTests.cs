/*
 * Checks that static lookups load from seeded tables, and how a report row lays out its children.
 * Culture and MemberVersion are filled by their Load methods from the shared connection and then
 * queried by key. Box gives RowElement children of fixed size, so the printed and hinted sizes can
 * be worked out by hand.
 */
using System;
using System.Drawing;
using Xunit;

public class DataLayerTests
{
    [Fact]
    public void CulturesLoadFromTheTable()
    {
        Db.Exec("delete from cultures; insert into cultures (id, name) values (1, 'Russian'), (2, 'Ukrainian')");
        Assert.True(Culture.LoadList(Db.Conn, null));
        Assert.Equal(2, Culture.Items.Count);
        Assert.Equal("Ukrainian", Culture.CultureName(2));
        // An unknown id gives an empty name, not null.
        Assert.Equal("", Culture.CultureName(99));
    }

    [Fact]
    public void MemberVersionsLoadByKeyAndCapitatedCopiesTheMVText()
    {
        Db.Exec("delete from member_versions; insert into member_versions (client, year, code, date, text) values "
            + "(7, 2026, 'MV', '2026-01-05', 'mv text'), (7, 2026, 'F5588', '2026-02-01', 'form'), (8, 2025, 'MV', '2025-03-01', 'other')");
        Assert.True(MemberVersion.Load(Db.Conn));
        Assert.Equal("other", MemberVersion.Get(8, 2025, "MV").Text);
        Assert.Equal(new DateTime(2026, 2, 1), MemberVersion.Get(7, 2026, "F5588").Date.Date);
        // No CP row was seeded: the expected text comes from client 7's MV row and the date from
        // its F5588 row.
        MemberVersion cp = MemberVersion.Get(7, 2026, "CP");
        Assert.Equal("mv text", cp.Text);
        Assert.Equal(new DateTime(2026, 2, 1), cp.Date.Date);
        Assert.Null(MemberVersion.Get(7, 2025, "MV"));

        MemberVersion second = new MemberVersion();
        second.set("client", 8u); second.set("year", 2025u); second.set("code", "MV"); second.set("text", "second");
        // Adding under a key that is already held keeps the old entry; only after Remove does the
        // new one take its place.
        MemberVersion.Add(second);
        Assert.Equal("other", MemberVersion.Get(8, 2025, "MV").Text);
        MemberVersion.Remove(MemberVersion.Get(8, 2025, "MV"));
        MemberVersion.Add(second);
        Assert.Equal("second", MemberVersion.Get(8, 2025, "MV").Text);
    }

    class Box : Report.BaseElement
    {
        SizeF size_;
        public Box(float w, float h) { size_ = new SizeF(w, h); }
        public override void Print(Graphics g, RectangleF rec, ref RectangleF real) { real = new RectangleF(rec.Location, size_); }
        public override SizeF HintSize(Graphics g, SizeF area) { return size_; }
    }

    [Fact]
    public void RowElementLaysChildrenSideBySide()
    {
        using (Bitmap bmp = new Bitmap(200, 200))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            Report.RowElement row = new Report.RowElement { space = 2, MiddleBorderWidth = 1, OuterBorderWidth = 1 };
            row.Add(new Box(10, 5));
            row.Add(new Box(20, 8));
            RectangleF real = new RectangleF();
            row.Print(g, new RectangleF(3, 4, 100, 100), ref real);
            // Width 34 is the children's 10 + 20 plus 4 from spacing and borders; the height is
            // the taller child's, 8.
            Assert.Equal(new RectangleF(3, 4, 34, 8), real);
            Assert.Equal(new SizeF(34, 8), row.HintSize(g, new SizeF(100, 100)));

            // A minimum size larger than the content wins over the 34 by 8 the row would otherwise
            // print.
            row.minSize = new SizeF(50, 12);
            row.Print(g, new RectangleF(0, 0, 100, 100), ref real);
            Assert.Equal(new SizeF(50, 12), real.Size);
        }
    }
}
