/*
 * An exception with a fixed message that wraps the failure which stopped a singleton from being
 * built.
 */
using System;

namespace De.Lantavo.Exceptions
{
    public class LantavoSingletonCannotBeInitializedException : Exception
    {
        public LantavoSingletonCannotBeInitializedException(Exception innerException)
            : base("Singleton cannot be initialized.", innerException)
        {
        }
    }
}
