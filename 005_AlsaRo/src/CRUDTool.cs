/*
 * Reads and writes one path's attributes, keep-on-site entries and keywords by running text
 * commands through HSToolCaller.RunHSTK. Each tool quotes every argument it builds, and reads JSON
 * replies with Newtonsoft.Json, mostly as dynamic objects. The keep-on-site and keyword tools read
 * a path's list with two calls, local then inherited, and flag the second set as inherited.
 * Deletes are skipped for properties whose CanBeRemoved is false. Several members throw
 * NotImplementedException, so callers reach each tool only through the members it carries out.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AlsaRo
{
    /// <summary>
    /// The six operations each property kind's tool offers, keyed by property name and path.
    /// </summary>
    public abstract class CRUDTool
    {
        public abstract void CreateProperty(MetadataProperty property);
        public abstract MetadataProperty ReadProperty(string propertyName, string filePath);
        public abstract bool PropertyExists(string propertyName, string filePath);
        public abstract void UpdateProperty(MetadataProperty property, string filePath);
        public abstract void DeleteProperty(MetadataProperty property);
        public abstract MetadataProperty[] MetadataProperties(string filePath);
    }

    public class HSAttributeCRUDTool : CRUDTool, INameSelectionPropertyCRUDTool
    {
        /// <summary>
        /// Wraps a value in double quotes by the usual Windows command-line rules, so it reaches
        /// the tool as one argument. Backslashes are counted rather than written at once. Before a
        /// quote they are doubled, plus one to escape the quote: a\"b becomes "a\\\"b". Before the
        /// closing quote they are doubled: c:\dir\ becomes "c:\dir\\". Anywhere else they are kept
        /// as they are. Null is quoted as "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\') { backslashes++; continue; }
                // Writes the pending backslashes, doubled and plus one when they precede a quote,
                // then resets the count.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so that the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        public override void CreateProperty(MetadataProperty property)
        {
            throw new NotImplementedException();
        }

        public override void DeleteProperty(MetadataProperty property)
        {
            // Non-removable properties are skipped silently.
            if (property.CanBeRemoved)
            {
                HSToolCaller.RunHSTK($"attribute delete {QuoteArgument(property.Name)} {QuoteArgument(property.FileName)}");
            }
        }

        /// <summary>
        /// Maps each column of the typed attributes table to its type name, one tool call per use.
        /// A repeated column name makes Dictionary.Add throw.
        /// </summary>
        private IDictionary<string, string> GetAttributeSchema(string filePath)
        {
            dynamic data = JsonConvert.DeserializeObject(HSToolCaller.RunHSTK($"-j eval -e \"column_definitions(#attributes_typed_table)\" --raw {QuoteArgument(filePath)}"));
            var dict = new Dictionary<string, string>();
            foreach (dynamic item in data)
            {
                string attributeKey = item[0]; // COLUMN_NAME
                string attributeType = item[2]; // TYPE
                dict.Add(attributeKey, attributeType);
            }
            return dict;
        }

        public string[] GetNameSeletionList(string filePath)
        {
            // Available attribute names come from the schema's keys, so this costs one tool call.
            return GetAttributeSchema(filePath).Keys.ToArray();
        }

        public Type GetDataTypeForProperty(string filePath, string property)
        {
            var schema = GetAttributeSchema(filePath);
            // A property missing from the schema throws KeyNotFoundException here, and a type not
            // listed below throws NotImplementedException.
            string dataType = schema[property];
            switch (dataType)
            {
                case "INTEGER":
                    return typeof(int);
                case "LOGICAL":
                    return typeof(bool);
                case "TIMESPAN":
                    return typeof(TimeSpan);
                case "DATETIME":
                    return typeof(DateTime);
                case "TEXT":
                    return typeof(string);
                case "TABLE":
                    return typeof(Array);
                case "#ANONYMOUS":
                    return typeof(object);
            }
            throw new NotImplementedException();
        }

        public override MetadataProperty[] MetadataProperties(string filePath)
        {
            // Costs one schema call, then one "attribute get" call for each name.
            return GetNameSeletionList(filePath).Select(name => ReadProperty(name, filePath)).ToArray();
        }

        public override bool PropertyExists(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override MetadataProperty ReadProperty(string propertyName, string filePath)
        {
            // The reply is read as a single JSON string, whatever the attribute's type.
            var propertyValue = JsonConvert.DeserializeObject<string>(HSToolCaller.RunHSTK($"-j attribute get {QuoteArgument(propertyName)} {QuoteArgument(filePath)}"));
            return new AttributeProperty<string>(filePath, propertyName, propertyValue, false, false, false);
        }

        public override void UpdateProperty(MetadataProperty property, string filePath)
        {
            // The property must implement IUpdateValueExpression, or the cast throws
            // InvalidCastException. Its expression is passed with -e rather than as a literal
            // value.
            var expressed = (IUpdateValueExpression)property;
            HSToolCaller.RunHSTK($"-j attribute set {QuoteArgument(property.Name)} -e {QuoteArgument(expressed.UpdateValueExpression())} {QuoteArgument(filePath)}");
        }
    }

    public class HSKeepOnSiteCRUDTool : CRUDTool, INameSelectionPropertyCRUDTool
    {
        private static string QuoteArgument(string value)
        {
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        public override void CreateProperty(MetadataProperty property)
        {
            HSToolCaller.RunHSTK($"keep-on-site add {QuoteArgument(property.Name)} {QuoteArgument(property.FileName)}");
        }

        public override void DeleteProperty(MetadataProperty property)
        {
            if (property.CanBeRemoved)
            {
                HSToolCaller.RunHSTK($"keep-on-site delete {QuoteArgument(property.Name)} {QuoteArgument(property.FileName)}");
            }
        }

        public string[] GetNameSeletionList(string filePath)
        {
            var file = new FileInfo(filePath);
            try
            {
                return JsonConvert.DeserializeObject<string[]>(HSToolCaller.RunHSTK($"-j keep-on-site available {QuoteArgument(file.DirectoryName)}"));
            }
            catch { }
            return new string[0];
        }

        public override MetadataProperty[] MetadataProperties(string filePath)
        {
            var list = new List<KeepOnSiteProperty>();
            // Get keep-on-site entries set on this object
            string status = HSToolCaller.RunHSTK($"-j keep-on-site list {QuoteArgument(filePath)} --local");
            list.AddRange(parseKeepOnSiteJson(status, filePath));

            // Get inherited keep-on-site entries
            string inherited = HSToolCaller.RunHSTK($"-j keep-on-site list {QuoteArgument(filePath)} --inherited");
            foreach (KeepOnSiteProperty prop in parseKeepOnSiteJson(inherited, filePath))
            {
                // Mark it as inherited bc hstk is weird
                prop.IsInherited=true;
                list.Add(prop);
            }
            return list.ToArray();
        }

        public override bool PropertyExists(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override MetadataProperty ReadProperty(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override void UpdateProperty(MetadataProperty property, string filePath)
        {
            // Setting an entry is done the same way as adding it.
            CreateProperty(property);
        }

        /// <summary>
        /// Takes the word inside a trailing call with one quoted argument. For example,
        /// site('alpha') yields alpha. Text that does not end this way is skipped.
        /// </summary>
        Regex regex = new Regex(@"\w+\('(\w+)'\)$", RegexOptions.IgnoreCase);
        private List<KeepOnSiteProperty> parseKeepOnSiteJson(string data, string filePath)
        {
            var list = new List<KeepOnSiteProperty>();
            dynamic parsed = JsonConvert.DeserializeObject(data);

            // If json is null just return an empty list
            if (parsed == null) return list;

            foreach (var item in parsed.PARTICIPANT_SITES_TABLE)
            {
                // Each entry carries its site as expression text, and only that text is used to
                // get the site name.
                var siteExpression = (string)item.SITE.HAMMERSCRIPT;

                var m = regex.Match(siteExpression);
                if (m.Success && m.Groups.Count > 1)
                {
                    list.Add(new KeepOnSiteProperty(filePath, m.Groups[1].Value, false, false));
                }
            }
            return list;
        }
    }

    public class HSKeywordCRUDTool : CRUDTool
    {
        private static string QuoteArgument(string value)
        {
            // Same quoting as in HSAttributeCRUDTool.QuoteArgument.
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            return sb.Append('"').ToString();
        }

        public override void CreateProperty(MetadataProperty property)
        {
            HSToolCaller.RunHSTK($"keyword add {QuoteArgument(property.Name)} {QuoteArgument(property.FileName)}");
        }

        public override void DeleteProperty(MetadataProperty property)
        {
            if (property.CanBeRemoved)
            {
                HSToolCaller.RunHSTK($"keyword delete {QuoteArgument(property.Name)} {QuoteArgument(property.FileName)}");
            }
        }

        public override MetadataProperty[] MetadataProperties(string filePath)
        {
            var list = new List<KeywordProperty>();
            // Get keywords set on this object
            string status = HSToolCaller.RunHSTK($"-j keyword list {QuoteArgument(filePath)} --local");
            list.AddRange(parseKeywordsJson(status, filePath));

            // Get inherited keywords
            string inherited = HSToolCaller.RunHSTK($"-j keyword list {QuoteArgument(filePath)} --inherited");
            foreach (KeywordProperty prop in parseKeywordsJson(inherited, filePath))
            {
                // Mark it as inherited bc hstk is weird
                prop.IsInherited = true;
                list.Add(prop);
            }
            return list.ToArray();
        }

        public override bool PropertyExists(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override MetadataProperty ReadProperty(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override void UpdateProperty(MetadataProperty property, string filePath)
        {
            throw new NotImplementedException();
        }

        private List<KeywordProperty> parseKeywordsJson(string data, string filePath)
        {
            var list = new List<KeywordProperty>();
            dynamic parsed = JsonConvert.DeserializeObject(data);

            // If json is null just return an empty list
            if (parsed == null) return list;

            foreach (var item in parsed.KEYWORDS_TABLE)
            {
                string keyword = item.KEYWORD;

                // Each table row gives one keyword, and every property is built not inherited.
                // MetadataProperties flags the inherited ones afterwards.
                list.Add(new KeywordProperty(filePath, keyword, false, false));
            }
            return list;
        }
    }
}
