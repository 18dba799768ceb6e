using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Exceptions
{
    [Serializable]
    public class LantavoSingletonCannotBeInitializedException : Exception
    {
        public LantavoSingletonCannotBeInitializedException(Exception innerException)
            : base("Singleton cannot be initialized.", innerException)
        {
        }

        protected LantavoSingletonCannotBeInitializedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
