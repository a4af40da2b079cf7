using MelbeRa.v2;
using System;

namespace AlsaRo.v2.Extensions
{
    public static class PropertyTypeDriverExtension
    {
        public static String GetCommandName(this PropertyType type)
        {
            switch (type)
            {
                case PropertyType.Attribute:
                    return "attribute";
                case PropertyType.Tag:
                    return "tag";
                case PropertyType.Label:
                    return "label";
                case PropertyType.Keyword:
                    return "keyword";
                case PropertyType.KeepOnSite:
                    return "keep-on-site";
                default: throw new Exception($"Unknown property type: {type}");
            }
        }

        public static String GetListCommand(this PropertyType type)
        {
            return type.GetCommandName() + " list";
        }
    }
}
