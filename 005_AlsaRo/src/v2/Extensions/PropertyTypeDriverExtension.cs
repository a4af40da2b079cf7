/*
 * Maps each v2 property type to its hs command word and builds the list command from that word. An
 * unknown value throws, with the type named in the message.
 */
using MelbeRa.v2;
using System;

namespace AlsaRo.v2.Extensions
{
    public static class PropertyTypeDriverExtension
    {
        public static String GetCommandName(this PropertyType type)
        {
            // The word is the first token of each sub-command, and KEEPONSITE uses the hyphenated
            // form.
            switch (type)
            {
                case PropertyType.ATTRIBUTE:
                    return "attribute";
                case PropertyType.TAG:
                    return "tag";
                case PropertyType.LABEL:
                    return "label";
                case PropertyType.KEYWORD:
                    return "keyword";
                case PropertyType.KEEPONSITE:
                    return "keep-on-site";
                default: throw new Exception($"Unknown property type: {type}");
            }
        }

        public static String GetListCommand(this PropertyType type)
        {
            // Example: TAG gives tag list, and the driver then adds -j in front and the quoted
            // path after.
            return type.GetCommandName() + " list";
        }
    }
}
