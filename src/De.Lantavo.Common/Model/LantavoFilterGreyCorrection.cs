/*
 * Holds grey corrections in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace De.Lantavo.Common.Model
{
    public class LantavoFilterGreyCorrection
    {
        public List<LantavoGreyCorrection> GreyCorrections { get; set; } = new List<LantavoGreyCorrection>();
    }
}
