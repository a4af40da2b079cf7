/*
 * Builds the hs get command that reads a value property's value: the type's command word, get, and
 * the quoted name. HstkDriver.GetValue runs this command and deserializes the JSON into V.
 */
using MelbeRa.v2;
using System;
using System.Text;

namespace AlsaRo.v2.Extensions
{
    public static class ValuePropertyDriverExtension
    {
        /// <summary>
        /// V cannot be inferred from the receiver, so callers name both type arguments, as GetValue
        /// does. Example: a KEYWORD named k gives keyword get "k".
        /// </summary>
        public static string GetValueCommand<T, V>(this T property) where T : ValueProperty<V>
        {
            return property.Type.GetCommandName() + " get " + QuoteArgument(property.Name);
        }

        /// <summary>
        /// Quoting matches the other QuoteArgument copies, and null becomes an empty quoted
        /// argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
