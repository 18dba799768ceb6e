/*
 * A scan filter chain subtype with no members beyond the base chain.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoScanFilterChainMono : LantavoFilterChain
    {
    }
}
