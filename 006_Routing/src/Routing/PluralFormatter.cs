/*
 * Formats an int count as the number, the word record and a singular or plural suffix chosen by
 * the format string.
 */
using System;

namespace Routing
{
    internal class PluralFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return this;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            string[] options = (format ?? string.Empty).Split(';');
            if (options.Length != 2 || !(arg is int))
                return arg == null ? string.Empty : arg.ToString();

            int argAsInt = (int)arg;
            // With format ;s, a count of 1 gives 1 record and a count of 3 gives 3 records.
            int option = (argAsInt == 1) ? 0 : 1;
            return argAsInt.ToString() + " record" + options[option];
        }
    }
}
