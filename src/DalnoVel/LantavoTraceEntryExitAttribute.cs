/*
 * Marker attribute for methods and constructors; it carries no data and no behaviour.
 */
using System;

namespace De.DalnoVel
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class LantavoTraceEntryExitAttribute : Attribute
    {
    }
}
