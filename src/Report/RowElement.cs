/*
 * Lays out child elements left to right in one row, with a fixed gap after each, every child
 * printed into the area still left to its right. Print draws the children, sizes the row to their
 * summed width and tallest height (raised to the minimum size), then draws dividers and an outer
 * border; HintSize computes the same size without drawing.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Report
{
    public class RowElement : BaseElement
    {
        public float space = 0.1f;

        public override void Print(Graphics g, RectangleF rec, ref RectangleF real)
        {
            float mh = 0;
            float xoff = 0;
            float yoff = 0;

            List<float> dividers = new List<float>();
            foreach (BaseElement el in children_)
            {
                RectangleF r = new RectangleF();
                el.Print(g, new RectangleF(xoff + rec.X, yoff + rec.Y, rec.Width - xoff, rec.Height - yoff), ref r);
                xoff += (r.Width + space);
                // The divider sits halfway into the gap after this child; e.g. a first child 50
                // wide with space 0.1 makes xoff 50.1 and the divider offset 50.05.
                dividers.Add(xoff - space / 2);
                if (r.Height > mh)
                    mh = r.Height;
            }

            if (minSize.Width > xoff)
                xoff = minSize.Width;

            if (minSize.Height > mh)
                mh = minSize.Height;

            real = new RectangleF(rec.Location, new SizeF(xoff, mh));

            float borderw = MiddleBorderWidth;
            if (borderw > 0)
            {
                float x = real.Left;
                using Pen pen = new Pen(DrawBrush, borderw);
                // The last divider is skipped so lines fall only between children; x is added
                // because dividers are offsets from the row's left edge.
                for (int i = 0; i < dividers.Count - 1; i++)
                {
                    float l = dividers[i];
                    g.DrawLine(pen, new PointF(x + l, real.Top), new PointF(x + l, real.Bottom));
                }
            }

            borderw = OuterBorderWidth;
            if (borderw > 0)
            {
                using Pen pen = new Pen(DrawBrush, borderw);
                g.DrawRectangle(pen, real.X, real.Y, real.Width, real.Height);
            }
        }

        public override SizeF HintSize(Graphics g, SizeF area)
        {
            SizeF ms = HintMaxSize(area);

            float w = 0, mh = 0;

            foreach (BaseElement el in children_)
            {
                SizeF elhs = el.HintSize(g, new SizeF(ms.Width - w, ms.Height));
                w += (elhs.Width + space);
                if (elhs.Height > mh)
                    mh = elhs.Height;
            }

            if (minSize.Width > w)
                w = minSize.Width;

            if (minSize.Height > mh)
                mh = minSize.Height;

            return new SizeF(w, mh);
        }
    }
}
