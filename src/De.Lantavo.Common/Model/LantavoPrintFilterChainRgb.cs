/*
 * A print filter chain that adds a grey correction filter, created with the chain.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPrintFilterChainRgb : LantavoFilterChain
    {
        public LantavoFilterGreyCorrection GreyCorrection { get; set; } = new LantavoFilterGreyCorrection();
    }
}
