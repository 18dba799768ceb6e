/*
 * Converts a length in millimetres to one unit and formats it with a culture.
 */
using System.Globalization;

namespace De.Lantavo.Common.Localization
{
    public class LantavoUnitInfo
    {
        private readonly string _unitSymbol;
        private readonly double _millimetersPerUnit;

        public LantavoUnitInfo(string unitSymbol, double millimetersPerUnit)
        {
            _unitSymbol = unitSymbol;
            _millimetersPerUnit = millimetersPerUnit;
        }

        /// <summary>
        ///     Converts millimetres to this unit and formats the value with the culture.
        /// </summary>
        public string MakeValueStringFromStandard(double millimeters, bool withUnitSymbol, CultureInfo culture)
        {
            // "0.##" keeps at most two decimals and drops trailing zeros. For example, 1234 mm at
            // 1000 mm per unit gives "1.23", or "1,23" in a culture that uses a decimal comma.
            string value = (millimeters / _millimetersPerUnit).ToString("0.##", culture);
            return withUnitSymbol ? value + " " + _unitSymbol : value;
        }
    }
}
