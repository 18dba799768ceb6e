/*
 * Server kinds; Print is 0, the value of an unset field.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoServerType
    {
        Print,
        Scan
    }
}
