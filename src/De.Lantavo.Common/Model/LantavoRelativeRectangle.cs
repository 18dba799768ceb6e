/*
 * A rectangle whose values are fractions of another rectangle and are set only in the constructor;
 * left 0.5 with width 0.5 covers the right half. Nothing checks that values stay between 0 and 1.
 */
namespace De.Lantavo.Common.Model
{
    /// <summary>
    ///     A rectangle in fractions of 1 of another one.
    /// </summary>
    public class LantavoRelativeRectangle
    {
        public LantavoRelativeRectangle(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }
    }
}
