/*
 * A scan filter chain that adds a grey correction filter, created with the chain.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoScanFilterChainColor : LantavoFilterChain
    {
        public LantavoFilterGreyCorrection GreyCorrection { get; set; } = new LantavoFilterGreyCorrection();
    }
}
