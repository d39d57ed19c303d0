using System.Collections.Generic;
using System.Drawing;

namespace Report
{
    /// <summary>
    /// A node of a printed layout: it measures itself, prints into a rectangle and reports the
    /// part it used.
    /// </summary>
    public abstract class BaseElement
    {
        protected List<BaseElement> children_ = new List<BaseElement>();

        public SizeF minSize = SizeF.Empty;
        /// <summary>
        /// An empty width or height sets no limit.
        /// </summary>
        public SizeF maxSize = SizeF.Empty;
        public float MiddleBorderWidth = 0;
        public float OuterBorderWidth = 0;
        public Brush DrawBrush = Brushes.Black;

        public BaseElement Add(BaseElement child)
        {
            children_.Add(child);
            return child;
        }

        public SizeF HintMaxSize(SizeF area)
        {
            return new SizeF(maxSize.Width > 0 && maxSize.Width < area.Width ? maxSize.Width : area.Width,
                maxSize.Height > 0 && maxSize.Height < area.Height ? maxSize.Height : area.Height);
        }

        public abstract void Print(Graphics g, RectangleF rec, ref RectangleF real);

        public abstract SizeF HintSize(Graphics g, SizeF area);
    }
}
