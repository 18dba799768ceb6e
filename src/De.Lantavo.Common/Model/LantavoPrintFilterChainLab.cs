/*
 * A print filter chain that adds a color exchange filter, created with the chain.
 */
namespace De.Lantavo.Common.Model
{
    public class LantavoPrintFilterChainLab : LantavoFilterChain
    {
        public LantavoFilterColorExchange ColorExchange { get; set; } = new LantavoFilterColorExchange();
    }
}
