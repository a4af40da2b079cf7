/*
 * Declares a second set of property kinds in which each class reports its kind by overriding Type
 * with one enum member. The attribute and tag kinds are generic over their value type, while the
 * keep-on-site, keyword and label kinds take no type parameter. The enum has the same members and
 * descriptions as METADATA_PROPERTY_TYPE.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MelbeRa.v2
{
    public enum PropertyType
    {
        [Description("Attribute")]
        ATTRIBUTE,
        [Description("Tag")]
        TAG,
        [Description("Label")]
        LABEL,
        [Description("keyword")]
        KEYWORD,
        [Description("Keep On Site")]
        KEEPONSITE,
    }
    /// <summary>
    /// Exposes a typed, settable value for properties that carry one.
    /// </summary>
    public interface IValueProperty<T>
    {
        T Value { get; set; }
    }

    public class AttributeProperty<T>: ValueProperty<T>
    {
        public override PropertyType Type => PropertyType.ATTRIBUTE;
    }

    public class KeepOnSiteProperty : BaseProperty
    {
        public override PropertyType Type => PropertyType.KEEPONSITE;
    }
    public class KeywordProperty : BaseProperty
    {
        public override PropertyType Type => PropertyType.KEYWORD;
    }
    public class LabelProperty : BaseProperty
    {
        public override PropertyType Type => PropertyType.LABEL;
    }

    public class TagProperty<T>: ValueProperty<T>
    {
        public override PropertyType Type => PropertyType.TAG;
    }
}
