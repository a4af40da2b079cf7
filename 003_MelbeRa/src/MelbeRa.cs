/*
 * Wraps single values so they can be rendered as text and negated into "mask" expressions. It also
 * defines the metadata record that gathers a path's labels, keywords, tags, sites and attribute
 * properties, and the base property class that keeps the inherited and implied flags consistent
 * and checks names on assignment. A helper makes deep copies through a JSON round trip and holds
 * an ordered table from importance names to numbers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MelbeRa
{
    /// <summary>
    /// Lets values of any type be handled as plain text, as their negated mask form, or tested for
    /// already being negated.
    /// </summary>
    public interface IHSValue
    {
        String ValueAsString();
        String ValueMask();
        Boolean IsMask();
    }
    public class HSValue<T> : IHSValue
    {
        public T Value { get; set; }
        public HSValue(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns null for a null value, so ValueMask and IsMask can short-circuit; otherwise uses
        /// the value's own string form, e.g. 5 gives "5".
        /// </summary>
        public String ValueAsString()
        {
            if (Value != null)
            {
                return $"{Value}";
            }
            return null;
        }
        public T GetValue()
        {
            return Value;
        }

        /// <summary>
        /// Case-insensitive and anchored only at the end: it matches text that ends with
        /// EXPRESSION(...), and group 1 greedily takes everything up to the final closing
        /// parenthesis.
        /// </summary>
        private Regex expressionRegex = new Regex(@"EXPRESSION\s*\((.+)\)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Negates the text form: "5" becomes "-(5)", "EXPRESSION(a+b)" becomes
        /// "#NORMALIZE_EXPRESSION(EXPRESSION(-(a+b)))", and null stays null.
        /// </summary>
        public String ValueMask()
        {
            string mask = ValueAsString();
            if (mask == null)
            {
                return mask;
            }
            var match = expressionRegex.Match(mask);
            if (match.Success)
            {
                return $"#NORMALIZE_EXPRESSION(EXPRESSION(-({match.Groups[1].Value})))";
            }
            return $"-({mask})";

        }

        /// <summary>
        /// A value counts as masked when the expression's inner text, or the whole text if no
        /// expression matches, starts with "-": "-(5)" and "EXPRESSION(-x)" give true, "5" and null
        /// give false.
        /// </summary>
        public Boolean IsMask()
        {
            var mask = ValueAsString();
            if (mask == null) return false;
            var match = expressionRegex.Match(mask);
            if (match.Success)
            {
                return match.Groups[1].Value.StartsWith("-");
            }

            return mask.StartsWith("-");
        }
    }

    public class PathMetadata: System.ICloneable
    {
        /// <summary>
        /// The lists start empty rather than null, so callers can add to them at once, though the
        /// setters still accept null.
        /// </summary>
        public List<PropertyTypes.LabelProperty> Labels { get; set; } = new List<PropertyTypes.LabelProperty>();
        public List<PropertyTypes.KeywordProperty> Keywords { get; set; } = new List<PropertyTypes.KeywordProperty>();
        public List<PropertyTypes.TagProperty<String>> Tags { get; set; } = new List<PropertyTypes.TagProperty<String>>();
        public List<PropertyTypes.KeepOnSiteProperty> KeepOnSites { get; set; } = new List<PropertyTypes.KeepOnSiteProperty>();

        public List<PropertyTypes.LabelProperty> AllLabels { get; set; } = new List<PropertyTypes.LabelProperty>();
        public List<PropertyTypes.TagProperty<Object>> AllTags { get; set; } = new List<PropertyTypes.TagProperty<Object>>();
        public List<PropertyTypes.KeepOnSiteProperty> AllSites { get; set; } = new List<PropertyTypes.KeepOnSiteProperty>();

        /// <summary>
        /// The single-valued properties have no initializer and stay null until they are assigned.
        /// </summary>
        public PropertyTypes.ColorAttributeProperty Color { get; set; }
        public PropertyTypes.ColorAttributeProperty LocalColor { get; set; }
        public PropertyTypes.ColorAttributeProperty InheritedColor { get; set; }
        public PropertyTypes.ColorAttributeProperty ObjectColor { get; set; }

        public PropertyTypes.BoolExprAttributeProperty Selected { get; set; }
        public PropertyTypes.BoolExprAttributeProperty InheritedSelected { get; set; }
        public PropertyTypes.BoolExprAttributeProperty ObjectSelected { get; set; }

        public PropertyTypes.BoolExprAttributeProperty Selected2 { get; set; }
        public PropertyTypes.BoolExprAttributeProperty InheritedSelected2 { get; set; }
        public PropertyTypes.BoolExprAttributeProperty ObjectSelected2 { get; set; }

        public PropertyTypes.BoolExprAttributeProperty Promote { get; set; }
        public PropertyTypes.BoolExprAttributeProperty InheritedPromote { get; set; }
        public PropertyTypes.BoolExprAttributeProperty ObjectPromote { get; set; }

        public PropertyTypes.BoolExprAttributeProperty Demote { get; set; }
        public PropertyTypes.BoolExprAttributeProperty InheritedDemote { get; set; }
        public PropertyTypes.BoolExprAttributeProperty ObjectDemote { get; set; }

        public PropertyTypes.ImportanceAttributeProperty Importance { get; set; }
        public PropertyTypes.RatingAttributeProperty Rating { get; set; }

        /// <summary>
        /// MemberwiseClone copies references only, so the clone shares every list and property
        /// object with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    /// <summary>
    /// The Description text gives each kind its display name.
    /// </summary>
    public enum METADATA_PROPERTY_TYPE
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


    public interface IUpdateValueExpression
    {
        String UpdateValueExpression();
    }

    /// <summary>
    /// Adds a typed value and an override flag to the base property, and makes overridden
    /// properties removable.
    /// </summary>
    public abstract class KeyValueMetadataProperty<T>: MetadataProperty
    {
        /// <summary>
        /// The base constructor runs first and assigns Name through the abstract
        /// IsValidMetadataName, so an override of that check runs before this body and must not
        /// depend on Value or IsOverridden.
        /// </summary>
        public KeyValueMetadataProperty(string fileName, string name, T value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, name, isInherited, isImlied)
        {
            Value = value;
            IsOverridden = isOverridden;
        }
        public T Value { get; set; }
        public Boolean IsOverridden { get; set;}

        public override bool CanBeRemoved {
            get
            {
                // Being overridden makes the property removable regardless of the flags: inherited
                // and overridden gives true, inherited alone gives false.
                return IsOverridden || (!IsImplied && !IsInherited);
            }
        }
    }
    public abstract class MetadataProperty: System.ICloneable
    {
        protected string _name;
        protected bool _isInherited;
        protected bool _isImplied;

        public abstract METADATA_PROPERTY_TYPE PropertyType { get; }
        public abstract bool IsValidMetadataName(string name);
        /// <summary>
        /// IsInherited is assigned before IsImplied so the implied setter sees the final inherited
        /// state; passing both as true leaves the property inherited and not implied.
        /// </summary>
        public MetadataProperty(string fileName, string name, bool isInherited = false, bool isImlied = false)
        {
            FileName = fileName;
            Name = name;
            IsInherited = isInherited;
            IsImplied = isImlied;
        }
        public string FileName { get; set; }
        public string Name {
            get => _name;
            set
            {
                // A rejected name throws ArgumentException and leaves _name unchanged, including
                // during construction.
                if (IsValidMetadataName(value))
                {
                    _name = value;
                }
                else
                {
                    throw new ArgumentException("That is not a valid name for this metadata property");
                }
            } 
        }
        public bool IsInherited {
            get => _isInherited;
            set { 
                _isInherited = value; 
                // Setting inherited to true clears the implied flag; setting it back to false does
                // not restore it.
                if (IsInherited) _isImplied = false; 
            } 
        }
        public bool IsImplied {
            get => _isImplied;
            set
            { 
                // Implied can be set to true only while the property is not inherited, so the two
                // flags are never both true.
                _isImplied = IsInherited ? false : value; 
            } 
        }

        public virtual Boolean CanBeRemoved
        {
            get
            {
                // Removable only when the property is defined locally, meaning it is neither
                // implied nor inherited.
                return !IsImplied && !IsInherited;
            }
        }

        /// <summary>
        /// A shallow copy; reference-typed members are shared with the original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class Util
    {
        /// <summary>
        /// Returns default(T) for null input; otherwise serializes and deserializes with Json.NET,
        /// so T must round-trip through JSON.
        /// </summary>
        public static T DeepClone<T>(T objectToClone)
        {
            if (objectToClone == null)
            {
                return default(T);
            }
            var settings = new JsonSerializerSettings
            { TypeNameHandling = TypeNameHandling.Auto };

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(objectToClone, settings), settings);
        }

        /// <summary>
        /// This is an ordered list, not a dictionary, so lookups must scan it; the named levels run
        /// from 0 for "None" up to 5 for "Very High".
        /// </summary>
        public static readonly List<KeyValuePair<string, int>> ImportanceMap = new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>("", -1),
                new KeyValuePair<string, int>("None", 0),
                new KeyValuePair<string, int>("Very Low", 1),
                new KeyValuePair<string, int>("Low", 2),
                new KeyValuePair<string, int>("Medium", 3),
                new KeyValuePair<string, int>("High", 4),
                new KeyValuePair<string, int>("Very High", 5),
            };
    }
}
