/*
 * Kinds of mailbox; Network, Ftp and Email follow Local as 2, 3 and 4.
 */
namespace De.Lantavo.Common.Model
{
    public enum LantavoMailboxGroup
    {
        Unknown = 0,
        Local = 1,
        Network,
        Ftp,
        Email
    }
}
