/*
 * Three integer values, each starting at -1 rather than 0.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoFilterValue
    {
        public int Value0 { get; set; } = -1;

        public int Value1 { get; set; } = -1;

        public int Value2 { get; set; } = -1;
    }
}
