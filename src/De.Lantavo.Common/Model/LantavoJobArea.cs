/*
 * One area of a job page, given as millimetre rectangles, with an id and an optional print quality
 * setting. JobPage can be set only from inside the assembly.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoJobArea
    {
        /// <summary>
        /// Starts as an empty rectangle at the origin rather than null.
        /// </summary>
        private LantavoMillimeterRectangle _sourceRectangle = new LantavoMillimeterRectangle(0, 0, 0, 0);

        public long Id { get; set; }

        public LantavoJobPage JobPage { get; internal set; }

        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// Unlike SourceRectangle, this property returns the stored instance itself.
        /// </summary>
        public LantavoMillimeterRectangle AbsoluteRectangle { get; set; } = new LantavoMillimeterRectangle(0, 0, 0, 0);

        /// <summary>
        ///     Gets a copy of the source rectangle, or sets it.
        /// </summary>
        public LantavoMillimeterRectangle SourceRectangle
        {
            // Each get builds a new rectangle, so changing the result leaves the stored one
            // unchanged. The setter stores the given instance itself.
            get { return new LantavoMillimeterRectangle(_sourceRectangle.Left, _sourceRectangle.Top, _sourceRectangle.Size.Width, _sourceRectangle.Size.Height); }
            set { _sourceRectangle = value; }
        }
    }
}
