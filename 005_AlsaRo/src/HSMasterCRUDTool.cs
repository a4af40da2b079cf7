/*
 * Sends create, update and delete of a metadata property to the CRUD tool chosen by GetCRUDTool
 * from the property's type. It builds a file's property list by joining what the attribute tool
 * and the label tool return. One shared instance is created when the type loads and is handed out
 * by getInstance, and the class keeps no state of its own.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using System.Collections.Generic;
using System.Linq;

namespace AlsaRo
{
    public class HSMasterCRUDTool
    {

        private static readonly HSMasterCRUDTool INSTANCE = new HSMasterCRUDTool();

        public void CreateProperty(MetadataProperty property)
        {
            property.GetCRUDTool().CreateProperty(property);
        }

        public void DeleteProperty(MetadataProperty property)
        {
            property.GetCRUDTool().DeleteProperty(property);
        }

        public MetadataProperty[] MetadataProperties(string filePath)
        {

            var attributes = MetadataPropertyExtenstions.AttributeCRUDTool.MetadataProperties(filePath);
            var labels = MetadataPropertyExtenstions.LabelCRUDTool.MetadataProperties(filePath);

            List<MetadataProperty> props = new List<MetadataProperty>(attributes);

            // Labels are appended after the attributes. Keywords, tags and keep-on-site values are
            // not gathered here.
            props.AddRange(labels);

            return props.ToArray();
        }

        public void UpdateProperty(MetadataProperty property, string filePath)
        {

            property.GetCRUDTool().UpdateProperty(property, filePath);

        }

        public static HSMasterCRUDTool getInstance()
        {
            return INSTANCE;
        }
    }
}
