/*
 * Reads and writes tags on a path by building hs.exe command lines, running them through
 * HSToolCaller.RunHSTK and parsing the JSON that comes back with Newtonsoft.Json. A listing makes
 * two calls, one for local tags and one for inherited tags, and marks the second set as inherited.
 * Every name, path and expression passes through QuoteArgument so that each one arrives at hs as a
 * single argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelbeRa;
using Newtonsoft.Json;
using MelbeRa.PropertyTypes;

namespace AlsaRo
{
    public class HSTagCRUDTool : CRUDTool
    {

        public override void CreateProperty(MetadataProperty property)
        {
            // Create issues the same tag set command as update, and it takes the path from the
            // property's own FileName.
            UpdateProperty(property, property.FileName);
        }

        public override void DeleteProperty(MetadataProperty property)
        {
            // A property that cannot be removed is skipped silently: no command is run and no
            // error is raised.
            if(property.CanBeRemoved)
            {
                HSToolCaller.RunHSTK("tag delete " + QuoteArgument(property.Name) + " " + QuoteArgument(property.FileName));
            }
        }

        public override MetadataProperty[] MetadataProperties(string filePath)
        {
            List<TagProperty<string>> props = new List<TagProperty<string>>();

            // Only the local call is guarded, so a failure there leaves the list empty. A failure
            // in the inherited call below propagates to the caller.
            try
            {
                string localResult = HSToolCaller.RunHSTK("-j tag list " + QuoteArgument(filePath) + " --local");

                props.AddRange(parseTagsJson(localResult, filePath));
            }
            catch
            {
                //No local tags to display, presumably to do directories.
                //This call fails so don't worry about it 
            }

            string inheritedResult =  HSToolCaller.RunHSTK("-j tag list " + QuoteArgument(filePath) + " --inherited ");

            var inheritedTags = parseTagsJson(inheritedResult, filePath);

            foreach(var tag in inheritedTags)
            {
                // Inherited tags come after the local ones and carry IsInherited. Nothing removes
                // duplicates, so a name that is both local and inherited shows up twice.
                tag.IsInherited = true;

                props.Add(tag);
            }

            return props.ToArray();
        }

        public override bool PropertyExists(string propertyName, string filePath)
        {
            throw new NotImplementedException();
        }

        public override MetadataProperty ReadProperty(string propertyName, string filePath)
        {
            string jsonValue = HSToolCaller.RunHSTK("-j tag get " + QuoteArgument(propertyName) + " " + QuoteArgument(filePath));

            // The output is a JSON string literal, so deserializing it as string removes the
            // surrounding quotes and the escapes.
            var value = JsonConvert.DeserializeObject<string>(jsonValue);


            return new TagProperty<string>(filePath, propertyName, value, false, false, false);

        }

        public override void UpdateProperty(MetadataProperty property, string filePath)
        {
            var tagProperty = (TagProperty<string>)property;
            // The value becomes a single-quoted literal for -e, with each embedded single quote
            // doubled, and null becomes an empty literal. Example: it's becomes 'it''s'.
            string expression = "'" + (tagProperty.Value ?? "").Replace("'", "''") + "'";
            HSToolCaller.RunHSTK(" -j tag set " + QuoteArgument(tagProperty.Name) + " -e " + QuoteArgument(expression) + " " + QuoteArgument(tagProperty.FileName));
        }

        /// <summary>
        /// Quotes a value by Windows command-line rules. Backslashes are counted and written as-is,
        /// except before a double quote, where each embedded quote gets 2n+1 backslashes, and
        /// before the closing quote, where they are doubled. Examples: a\"b becomes "a\\\"b", and
        /// C:\dir\ becomes "C:\dir\\". Null gives "".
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

        private List<TagProperty<string>> parseTagsJson(string data, string filePath)
        {
            List<TagProperty<string>> properties = new List<TagProperty<string>>();

            // Output that deserializes to null yields an empty list. Otherwise each TAGS_TABLE
            // entry is expected to carry NAME and VALUE fields.
            dynamic namedValueJsonObj = JsonConvert.DeserializeObject<dynamic>(data);

            if(namedValueJsonObj == null)
            {
                return properties;
            }

            foreach (dynamic namedValue in namedValueJsonObj.TAGS_TABLE)
            {
                string name = namedValue.NAME;
                string value = namedValue.VALUE;

                properties.Add(new TagProperty<string>(filePath, name, value, false, false, false));
            }

            return properties;
        }
    }
}
