/*
 * Builds the hs sub-command text for creating, updating, deleting and checking a property: the
 * command word for the property's type, then a verb, then the quoted name. HstkDriver adds the -j
 * switch before this text and the quoted path after it.
 */
using MelbeRa.v2;
using System;
using System.Text;

namespace AlsaRo.v2.Extensions
{
    public static class BasePropertyDriverExtension
    {
        public static string GetCreateCommand<T>(this T property) where T : BaseProperty
        {
            // Example: an ATTRIBUTE named my name gives attribute add "my name".
            return property.Type.GetCommandName() + " add " + QuoteArgument(property.Name);
        }
        public static string GetUpdateCommand<T>(this T property) where T : BaseProperty
        {
            // Update produces the same add command as create.
            return property.Type.GetCommandName() + " add " + QuoteArgument(property.Name);
        }
        public static string GetDeleteCommand<T>(this T property) where T : BaseProperty
        {
            return property.Type.GetCommandName() + " delete " + QuoteArgument(property.Name);
        }
        public static string GetIsExistsCommand<T>(this T property) where T : BaseProperty
        {
            return property.Type.GetCommandName() + " has " + QuoteArgument(property.Name);
        }

        /// <summary>
        /// Same quoting as the driver: backslashes are doubled only before a double quote or the
        /// closing quote, so the name reaches hs as one argument.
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
