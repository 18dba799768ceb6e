/*
 * Unit systems; Metric is 0, so an unset value means metric.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoUnitSystem
    {
        Metric,
        English
    }
}
