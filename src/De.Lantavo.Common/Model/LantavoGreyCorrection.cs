/*
 * One grey correction holding a filter value created on construction.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoGreyCorrection
    {
        public LantavoFilterValue Value { get; set; } = new LantavoFilterValue();
    }
}
