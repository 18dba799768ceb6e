/*
 * Writes each message to System.Diagnostics.Trace as one line with a level prefix, such as
 * "WARNING: Disk full". Every formatting method goes through Format. Exception methods write
 * either the full ToString, with the stack trace, or only the message and type name.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace De.DalnoVel
{
    public static class LantavoTracer
    {
        public static void TraceDebug(string format, params object[] args)
        {
            Write("DEBUG", Format(format, args));
        }

        public static void TraceDev(string format, params object[] args)
        {
            Write("DEV", Format(format, args));
        }

        public static void TraceInfo(string format, params object[] args)
        {
            Write("INFO", Format(format, args));
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Write("WARNING", Format(format, args));
        }

        public static void TraceError(string format, params object[] args)
        {
            Write("ERROR", Format(format, args));
        }

        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            Write("THIS CANNOT HAPPEN", Format(format, args));
        }

        public static void TraceException(Exception exception)
        {
            // A null exception writes just "EXCEPTION: ".
            Write("EXCEPTION", exception == null ? null : exception.ToString());
        }

        public static void TraceExceptionMessageAndType(Exception exception)
        {
            Write("EXCEPTION", exception == null ? null : exception.MessageAndType());
        }

        public static void TraceExceptionMessageAndType(Exception exception, string format, params object[] args)
        {
            // The formatted text and the exception's message and type are joined with one space.
            Write("EXCEPTION", Format(format, args) + " " + (exception == null ? null : exception.MessageAndType()));
        }

        private static void Write(string level, string message)
        {
            Trace.WriteLine(level + ": " + message);
        }

        // a format without arguments is written as it is
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            // Invariant culture, so numbers in messages do not depend on the thread's culture.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
