/*
 * Small static helpers: reading a member name from a lambda, invariant-culture formatting,
 * tolerant comparison, flag tests on job types, pixel-to-millimetre conversion and a short
 * exception text.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using De.Lantavo.Common.Model;

namespace De.DalnoVel
{
    public static class LantavoNewToolsPortable
    {
        /// <summary>
        /// For () =&gt; obj.Count this returns "Count". A value-type member read as object appears
        /// wrapped in a Convert node, which is unwrapped first; any other expression body throws
        /// ArgumentException.
        /// </summary>
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            Expression body = expression.Body;
            UnaryExpression unaryExpression = body as UnaryExpression;
            if (unaryExpression != null && unaryExpression.NodeType == ExpressionType.Convert)
            {
                body = unaryExpression.Operand;
            }

            MemberExpression memberExpression = body as MemberExpression;
            if (memberExpression == null) throw new ArgumentException("The expression does not read a member.", "expression");

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Invariant culture keeps the formatted text the same whatever the thread's culture is.
        /// </summary>
        public static string ExceptionFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The tolerance is inclusive: 1.0 and 1.1 with tolerance 0.1 compare equal as long as
        /// rounding keeps the difference at or below 0.1.
        /// </summary>
        public static bool AlmostEquals(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        public static bool HasAny(this LantavoJobTypes value, LantavoJobTypes flags)
        {
            // True if any bit of flags is set in value, not only if all of them are.
            return (value & flags) != 0;
        }

        public static double FromPixelToMillimeter(this long pixels, double dpi)
        {
            // 25.4 mm per inch: 100 pixels at 100 dpi give 25.4 mm.
            return pixels * 25.4 / dpi;
        }

        public static string MessageAndType(this Exception exception)
        {
            return exception.Message + " (" + exception.GetType().FullName + ")";
        }
    }
}
