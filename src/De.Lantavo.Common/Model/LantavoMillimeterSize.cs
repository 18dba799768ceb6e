/*
 * Width and height in millimetres; Area is recomputed from them on each read.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoMillimeterSize
    {
        public double Width { get; set; }

        public double Height { get; set; }

        public double Area
        {
            get { return Width * Height; }
        }
    }
}
