/*
 * Bit flags for job kinds; values combine, and None (0) means no flag.
 */
using System;

namespace De.Lantavo.Common.Model
{
    [Flags]
    public enum LantavoJobTypes
    {
        None = 0,
        EmailToMyself = 1,
        CopyToPrint = 2,
        Color2 = 4,
        Color3 = 8,
        Color4 = 16,
        OutputTypeCopy = 32
    }
}
