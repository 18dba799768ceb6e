/*
 * Holds a network target's IP address as text; nothing checks its format.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoNetworkSetting
    {
        public string IpAddress { get; set; }
    }
}
