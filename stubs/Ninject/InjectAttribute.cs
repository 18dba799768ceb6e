// Stand-in for Ninject's InjectAttribute (Ninject is not served by the package registry).
// It only marks the constructor that the container would call; nothing reads it here.
using System;

namespace Ninject
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }
}
