/*
 * Names a reader module; the name is its only data.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoReaderModule
    {
        public string Name { get; set; }
    }
}
