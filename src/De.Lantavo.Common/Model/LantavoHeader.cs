/*
 * Header with a single reader module property and nothing else.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoHeader
    {
        public LantavoReaderModule ReaderModule { get; set; }
    }
}
