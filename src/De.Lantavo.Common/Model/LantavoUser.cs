/*
 * Holds a user's display name as its only data.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoUser
    {
        public string DisplayName { get; set; }
    }
}
