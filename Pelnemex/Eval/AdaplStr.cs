using System;
using System.Globalization;
using System.Text;
using Pelnemex.Exceptions;

namespace Pelnemex.Eval
{
    /// <summary>
    /// ADAPL's str$(number, format): the number written in a picture format as long as the format. Conversion characters:
    /// # a digit (leading zeros as 0), Z a digit (leading zeros as blanks), . the decimal point, , a comma when digits
    /// precede it, a single + or - the sign (- shows a blank for a positive number), a trailing CR "CR" for a negative
    /// number, a single $ a dollar sign; a run of +, - or $ at the start floats: digits fill it and the sign or $ lands
    /// left of the leftmost digit. A number too long for the format gives asterisks; a negative number without a sign
    /// position gets its - in the leftmost blank, else asterisks too.
    /// </summary>
    public static class AdaplStr
    {
        /// <summary>
        /// Formats a number; throws <see cref="AdaplStrFormatException"/> for a character that is no conversion character.
        /// </summary>
        public static string StrS(string format, double value)
        {
            var negative = value < 0;
            var template = format ?? string.Empty;
            var suffix = string.Empty;
            // A trailing CR fills two positions: "CR" for a negative number and two blanks
            // otherwise, so the width stays that of the format. Clearing negative keeps the sign
            // from being placed a second time.
            if (template.EndsWith("CR", StringComparison.Ordinal))
            {
                suffix = negative ? "CR" : "  ";
                template = template.Substring(0, template.Length - 2);
                negative = false;
            }
            else if (template.Length > 1 && (template.EndsWith("+") || template.EndsWith("-")) && template.IndexOfAny(new[] { '#', 'Z' }) >= 0)
            {
                suffix = Sign(template[template.Length - 1], negative);
                template = template.Substring(0, template.Length - 1);
                negative = false;
            }
            var point = template.IndexOf('.');
            var integerTemplate = point >= 0 ? template.Substring(0, point) : template;
            var fractionTemplate = point >= 0 ? template.Substring(point + 1) : string.Empty;
            // Only # and Z may follow the decimal point.
            foreach (var c in fractionTemplate)
            {
                if (c != '#' && c != 'Z')
                {
                    throw new AdaplStrFormatException(format);
                }
            }
            // Rounding away from zero makes 2.5 with no fraction positions give 3 and not 2. For
            // example, 1234.567 with "####.##" gives the digits "1234.57".
            var digits = Math.Round(Math.Abs(value), fractionTemplate.Length, MidpointRounding.AwayFromZero)
                .ToString("F" + fractionTemplate.Length, CultureInfo.InvariantCulture);
            // Trimming the zeros leaves 0.5 with no integer digits, so a # shows 0 and a Z shows a
            // blank.
            var integerDigits = digits.Split('.')[0].TrimStart('0');
            // A format that has a point but no positions after it still shows the point.
            var fraction = fractionTemplate.Length > 0 ? "." + digits.Split('.')[1] : (point >= 0 ? "." : string.Empty);

            // The integer part, right to left.
            var floating = integerTemplate.Length > 1 && "+-$".IndexOf(integerTemplate[0]) >= 0 && integerTemplate[1] == integerTemplate[0]
                ? integerTemplate[0] : '\0';
            var result = new StringBuilder();
            var next = integerDigits.Length - 1;
            var floatingPlaced = false;
            for (var i = integerTemplate.Length - 1; i >= 0; i--)
            {
                var c = integerTemplate[i];
                // Floating positions take digits first. The first free one gets the sign or the $,
                // and any later ones get blanks: 5 with "$$$" gives " $5".
                if (c == floating)
                {
                    if (next >= 0)
                    {
                        result.Insert(0, integerDigits[next--]);
                    }
                    else if (!floatingPlaced)
                    {
                        result.Insert(0, floating == '$' ? "$" : Sign(floating, negative));
                        floatingPlaced = true;
                        // A floating + or - has already shown the sign; a floating $ leaves a
                        // negative number to the leftmost-blank step below.
                        negative = negative && floating == '$';
                    }
                    else
                    {
                        result.Insert(0, ' ');
                    }
                    continue;
                }
                switch (c)
                {
                    case '#':
                        result.Insert(0, next >= 0 ? integerDigits[next--] : '0');
                        break;
                    case 'Z':
                        result.Insert(0, next >= 0 ? integerDigits[next--] : ' ');
                        break;
                    case ',':
                        // The comma shows while digits remain to its left, or when a # to its left
                        // will print a 0.
                        result.Insert(0, next >= 0 || (i > 0 && integerTemplate[i - 1] == '#') ? ',' : ' ');
                        break;
                    case '+':
                    case '-':
                        result.Insert(0, Sign(c, negative));
                        // Clearing negative here keeps the leftmost-blank step below from adding a
                        // second minus.
                        negative = false;
                        break;
                    case '$':
                        result.Insert(0, '$');
                        break;
                    default:
                        throw new AdaplStrFormatException(format);
                }
            }
            // Digits that are left over mean the number does not fit, so the whole output becomes
            // asterisks as wide as the format.
            if (next >= 0)
            {
                return new string('*', format.Length);
            }
            if (negative)
            {
                var text = result.ToString();
                // The minus goes into the last blank before the first shown character: -5 with
                // "ZZ#" gives " -5", while -5 with "##" has no blank and gives "**".
                var firstShown = text.IndexOfAny("0123456789,$".ToCharArray());
                var blank = (firstShown < 0 ? text : text.Substring(0, firstShown)).LastIndexOf(' ');
                if (blank < 0)
                {
                    return new string('*', format.Length);
                }
                result[blank] = '-';
            }
            return result + fraction + suffix;
        }

        /// <summary>
        /// Gives - for a negative number, + only at a + position, and a blank for a positive number
        /// at a - position.
        /// </summary>
        private static string Sign(char signCharacter, bool negative)
        {
            return negative ? "-" : (signCharacter == '+' ? "+" : " ");
        }
    }
}
