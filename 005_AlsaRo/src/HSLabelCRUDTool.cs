/*
 * Manages labels on a file by running HSTK commands through HSToolCaller.RunHSTK. Create and
 * delete issue label add and label delete commands. Reading runs the tool in JSON mode. It first
 * loads a table that maps label definition IDs to names, then lists the file's local and inherited
 * labels. Each listed label is resolved to its name through that table.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlsaRo
{
    public class HSLabelCRUDTool : CRUDTool, INameSelectionPropertyCRUDTool
    {
        public override void CreateProperty(MetadataProperty property)
        {
            // Both the name and the file path are quoted, so spaces or quotes in them stay inside
            // a single argument.
            HSToolCaller.RunHSTK($"label add {ArgumentQuoting.Quote(property.Name)} {ArgumentQuoting.Quote(property.FileName)}");
        }

        public override void DeleteProperty(MetadataProperty property)
        {
            // When CanBeRemoved is false, no command is run and nothing signals the skip.
            if (property.CanBeRemoved)
            {
                HSToolCaller.RunHSTK($"label delete {ArgumentQuoting.Quote(property.Name)} {ArgumentQuoting.Quote(property.FileName)}");
            }
        }

        private IDictionary<int, string> PossibleNamesDictionary(string file)
        {
            IDictionary<int, string> possibleNames = new Dictionary<int, string>();

            // The JSON is expected to hold LABEL_DEFINITIONS_TABLE, whose rows carry ID and NAME
            // fields.
            var obj = JsonConvert.DeserializeObject<dynamic>(HSToolCaller.RunHSTK($"-j eval -e label_definitions {ArgumentQuoting.Quote(file)}"));

            // When the output deserializes to null, an empty map is returned and every later name
            // lookup will miss.
            if (obj == null) return possibleNames;

            foreach (dynamic pair in obj.LABEL_DEFINITIONS_TABLE)
            {
                int id = (int)pair.ID;
                string name = (string)pair.NAME;
                // Add throws if the same ID appears twice in the definitions table.
                possibleNames.Add(id, name);
            }
            return possibleNames;
        }

        public string[] GetNameSeletionList(string filePath)
        {
            // Only the names are returned; the IDs that label lists refer to are dropped.
            return PossibleNamesDictionary(filePath).Values.ToArray();
        }

        public override MetadataProperty[] MetadataProperties(string filePath)
        {
            return ReadLabelMetadata(filePath).ToArray();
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

        private IList<LabelProperty> ReadLabelMetadata(string file)
        {
            // The definitions are fetched once and shared by both list reads, so one call runs the
            // tool three times.
            IDictionary<int, string> names = PossibleNamesDictionary(file);

            IList<LabelProperty> localLabels = ReadLocalLabelMetadata(file, names);

            IList<LabelProperty> inheritedLabels = ReadInheritedLabelMetadata(file, names);
            if (inheritedLabels != null)
            {
                foreach (var lp in inheritedLabels)
                {
                    // ParseLabelJSON always builds labels as not inherited, so the flag is set
                    // here. Inherited labels are appended after all local ones.
                    lp.IsInherited = true;
                    localLabels.Add(lp);
                }
            }
            return localLabels;
        }

        private IList<LabelProperty> ReadInheritedLabelMetadata(string file, IDictionary<int, string> names = null)
        {
            // This read and ReadLocalLabelMetadata differ only in passing --inherited instead of
            // --local.
            return ParseLabelJSONListJson(file, HSToolCaller.RunHSTK($"-j label list {ArgumentQuoting.Quote(file)} --raw --inherited"), names);
        }
        private IList<LabelProperty> ReadLocalLabelMetadata(string file, IDictionary<int, string> names = null)
        {
            return ParseLabelJSONListJson(file, HSToolCaller.RunHSTK($"-j label list {ArgumentQuoting.Quote(file)} --raw --local"), names);
        }

        private IList<LabelProperty> ParseLabelJSONListJson(string fileName, string data, IDictionary<int, string> names = null)
        {            
            List<LabelProperty> lstLabelheadingProperties = new List<LabelProperty>();

            var obj = JsonConvert.DeserializeObject<dynamic>(data);

            // Null output gives an empty list, never null.
            if (obj == null) 
                return lstLabelheadingProperties;

            foreach (var labelJson in obj.LABELS_TABLE)
            {
                lstLabelheadingProperties.Add(ParseLabelJSON(fileName, labelJson, names));
            }

            return lstLabelheadingProperties;
        }

        private LabelProperty ParseLabelJSON(string fileName, dynamic labelJson, IDictionary<int, string> names)
        {
            int id = (int)labelJson.LABEL_;
            // The names map must contain every listed LABEL_ id. A missing id throws
            // KeyNotFoundException, and a null map throws as well.
            string name = names[id];
            // Both flags start false; ReadLabelMetadata sets IsInherited afterwards for inherited
            // entries.
            return new LabelProperty(fileName, name, false, false);
        }
    }
}
