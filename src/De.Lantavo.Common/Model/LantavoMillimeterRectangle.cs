/*
 * A mutable rectangle in millimetres whose size is a separate object.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoMillimeterRectangle
    {
        public LantavoMillimeterRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Size = new LantavoMillimeterSize { Width = width, Height = height };
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public LantavoMillimeterSize Size { get; set; }

        /// <summary>
        ///     Narrows this rectangle to the given fraction of itself.
        /// </summary>
        public void ApplyRelativeRectangle(LantavoRelativeRectangle rectangle)
        {
            // The offsets use the old size, so they must run before the size is scaled: left 10,
            // width 200, relative left 0.25 and width 0.5 give left 60 and width 100.
            Left += rectangle.Left * Size.Width;
            Top += rectangle.Top * Size.Height;
            Size.Width *= rectangle.Width;
            Size.Height *= rectangle.Height;
        }
    }
}
