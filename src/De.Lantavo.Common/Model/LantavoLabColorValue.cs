/*
 * Holds one L, a and b color as integers. CopyContent overwrites all three in place, so references
 * to this instance see the new values.
 */
using System;

namespace De.Lantavo.Common.Model
{
    public class LantavoLabColorValue
    {
        public int ValueL { get; set; }

        public int ValueA { get; set; }

        public int ValueB { get; set; }

        public void CopyContent(LantavoLabColorValue source)
        {
            ValueL = source.ValueL;
            ValueA = source.ValueA;
            ValueB = source.ValueB;
        }
    }
}
