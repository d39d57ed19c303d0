using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace RepTable
{
    /// <summary>
    /// Draws and measures on a Graphics in device pixels, for positions and sizes given in its
    /// world units; the Graphics gets its state back on Dispose. Mono's System.Drawing draws
    /// and measures text in the units of the surface whatever the page unit, sizing fonts as if
    /// those units were pixels at 96 dpi: pixels of a bitmap (96 dpi, as in the print preview)
    /// and points of the printer's PostScript surface (whose DpiX is the printer's).
    /// </summary>
    internal class Device : IDisposable
    {
        private static readonly bool Mono = Type.GetType("Mono.Runtime") != null;

        private Graphics g_;
        private GraphicsState state_;
        private float[] world_;
        private float sx_, sy_, tx_, ty_;

        public Device(Graphics g)
        {
            float perInch = g.PageUnit == GraphicsUnit.Inch ? 1 : g.PageUnit == GraphicsUnit.Point ? 72 : g.PageUnit == GraphicsUnit.Document ? 300
                : g.PageUnit == GraphicsUnit.Millimeter ? 25.4f : g.PageUnit == GraphicsUnit.Display ? 100 : 0;
            sx_ = (perInch == 0 ? 1 : g.DpiX / perInch) * g.PageScale;
            sy_ = (perInch == 0 ? 1 : g.DpiY / perInch) * g.PageScale;
            float text = Mono && g.DpiX != 96 ? 72 / g.DpiX : 1;
            tx_ = sx_ * text;
            ty_ = sy_ * text;
            FontScale = (Mono ? g.DpiX * text / 96 : 1) * g.PageScale;
            world_ = g.Transform.Elements;
            state_ = g.Save();
            g.PageUnit = GraphicsUnit.Pixel;
            g.PageScale = 1;
            g_ = g;
        }

        /// <summary>
        /// The factor to make fonts with, so they print at their size on the page.
        /// </summary>
        public float FontScale { get; private set; }

        /// <summary>
        /// Sets the world transform for drawing in shape (or text) units and scales the rectangle.
        /// </summary>
        private RectangleF Units(RectangleF r, float x, float y)
        {
            g_.Transform = new Matrix(world_[0], world_[1] * y / x, world_[2] * x / y, world_[3], world_[4] * x, world_[5] * y);
            return new RectangleF(r.X * x, r.Y * y, r.Width * x, r.Height * y);
        }

        public void Line(float width, float x1, float y1, float x2, float y2)
        {
            RectangleF r = Units(RectangleF.FromLTRB(x1, y1, x2, y2), sx_, sy_);
            using (Pen pen = new Pen(Color.Black, Math.Max(1, width * sx_)))
                g_.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
        }

        public void Fill(Color color, RectangleF rec)
        {
            using (Brush b = new SolidBrush(color))
                g_.FillRectangle(b, Units(rec, sx_, sy_));
        }

        /// <summary>
        /// Draws the text wrapped in rec and cut off at its edges. The cut is a clip of the
        /// Graphics: Mono's PostScript surface cuts text drawn in a rectangle away entirely.
        /// </summary>
        public void DrawText(string text, Font font, RectangleF rec, StringFormat f)
        {
            g_.SetClip(Units(rec, sx_, sy_), CombineMode.Intersect);
            f.FormatFlags |= StringFormatFlags.NoClip;
            g_.DrawString(text, font, Brushes.Black, Units(rec, tx_, ty_), f);
        }

        /// <summary>
        /// The size of the text in world units, wrapped to width (none for 0).
        /// </summary>
        public SizeF MeasureText(string text, Font font, float width, StringFormat f)
        {
            g_.ResetTransform();
            SizeF s = g_.MeasureString(text, font, new SizeF(width * tx_, 0), f);
            return new SizeF(s.Width / tx_, s.Height / ty_);
        }

        public float FontHeight(Font font)
        {
            g_.ResetTransform();
            return font.GetHeight(g_) / ty_;
        }

        public void Dispose()
        {
            g_.Restore(state_);
        }
    }

    /// <summary>
    /// The look of a cell, read from a string of "key:value" pairs separated by ';': fontFamily
    /// (or fontName), fontSize in points, fontStyle (a comma list of bold, italic, underline,
    /// strikeout), align (left, center, right) and cellBackColor (a colour name). A later key
    /// overrides an earlier one; unknown keys and pairs without ':' are ignored.
    /// </summary>
    public class Style
    {
        public string FontFamily = "Arial";
        public float FontSize = 10;
        public FontStyle FontStyle = FontStyle.Regular;
        public StringAlignment Align = StringAlignment.Near;
        public Color CellBackColor = Color.Empty;

        public static Style Parse(string style)
        {
            Style s = new Style();
            foreach (string pair in (style ?? "").Split(';'))
            {
                int i = pair.IndexOf(':');
                if (i < 0) continue;
                string value = pair.Substring(i + 1).Trim();
                switch (pair.Substring(0, i).Trim().ToLowerInvariant())
                {
                    case "fontfamily":
                    case "fontname":
                        s.FontFamily = value;
                        break;
                    case "fontsize":
                        s.FontSize = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "fontstyle":
                        s.FontStyle = FontStyle.Regular;
                        foreach (string f in value.Split(','))
                            s.FontStyle |= (FontStyle)Enum.Parse(typeof(FontStyle), f.Trim(), true);
                        break;
                    case "align":
                        s.Align = value == "center" ? StringAlignment.Center : value == "right" ? StringAlignment.Far : StringAlignment.Near;
                        break;
                    case "cellbackcolor":
                        s.CellBackColor = Color.FromName(value);
                        break;
                }
            }
            return s;
        }

        /// <summary>
        /// A new font in points, times scale.
        /// </summary>
        public Font MakeFont(float scale)
        {
            return new Font(FontFamily, FontSize * scale, FontStyle);
        }
    }

    /// <summary>
    /// Text in a cell, wrapped to the width it is given; a width of 0 means no wrapping.
    /// </summary>
    public class Text : Report.BaseElement
    {
        public string Value;
        public Style Style;

        public Text(string value, Style style)
        {
            Value = value ?? "";
            Style = style;
        }

        private StringFormat Format()
        {
            StringFormat f = new StringFormat(StringFormat.GenericTypographic);
            // Lines cut at the rectangle's bottom still show.
            f.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
            f.Alignment = Style.Align;
            return f;
        }

        /// <summary>
        /// The text's size; empty text is as tall as one line and has no width.
        /// </summary>
        public override SizeF HintSize(Graphics g, SizeF area)
        {
            using (Device d = new Device(g))
            using (Font font = Style.MakeFont(d.FontScale))
            using (StringFormat f = Format())
            {
                SizeF s = d.MeasureText(Value.Length == 0 ? " " : Value, font, area.Width, f);
                // A little room, so the text measured here does not wrap when drawn in its width.
                return new SizeF(Value.Length == 0 ? 0 : s.Width * 1.01f, s.Height);
            }
        }

        /// <summary>
        /// Draws the text in rec, cut off at its edges.
        /// </summary>
        public override void Print(Graphics g, RectangleF rec, ref RectangleF real)
        {
            using (Device d = new Device(g))
            using (Font font = Style.MakeFont(d.FontScale))
            using (StringFormat f = Format())
                d.DrawText(Value, font, rec, f);
            real = new RectangleF(rec.Location, HintSize(g, new SizeF(rec.Width, 0)));
        }
    }

    /// <summary>
    /// A check box as tall as a line of its style's font, ticked when Value is true.
    /// </summary>
    public class Check : Report.BaseElement
    {
        public bool Value;
        public Style Style;

        public Check(bool value, Style style)
        {
            Value = value;
            Style = style;
        }

        public override SizeF HintSize(Graphics g, SizeF area)
        {
            using (Device d = new Device(g))
            using (Font font = Style.MakeFont(d.FontScale))
            {
                float h = d.FontHeight(font);
                return new SizeF(h, h);
            }
        }

        public override void Print(Graphics g, RectangleF rec, ref RectangleF real)
        {
            SizeF s = HintSize(g, rec.Size);
            float side = s.Height * 0.7f, x = rec.X + (s.Width - side) / 2, y = rec.Y + (s.Height - side) / 2;
            using (Device d = new Device(g))
            {
                d.Line(0.01f, x, y, x + side, y);
                d.Line(0.01f, x + side, y, x + side, y + side);
                d.Line(0.01f, x + side, y + side, x, y + side);
                d.Line(0.01f, x, y + side, x, y);
                if (Value)
                {
                    d.Line(0.01f, x, y, x + side, y + side);
                    d.Line(0.01f, x, y + side, x + side, y);
                }
            }
            real = new RectangleF(rec.Location, s);
        }
    }
}
