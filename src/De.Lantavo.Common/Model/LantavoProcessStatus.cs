/*
 * Two states; Active is 0, so a new page starts active.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoProcessStatus
    {
        Active,
        Inactive
    }
}
