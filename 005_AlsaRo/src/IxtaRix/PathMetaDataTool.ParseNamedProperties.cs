namespace AlsaRo.IxtaRix
{
    using MelbeRa.PropertyTypes;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// PathMetaDataTool provides utility methods to parse different types of metadata 
    /// such as labels, keywords, tags, and keep-on-site definitions from a JSON object.
    /// These parsed values are mapped to relevant metadata property types like <see cref="LabelProperty"/>, <see cref="KeywordProperty"/>, and <see cref="TagProperty{string}"/>.
    /// </summary>
    public partial class PathMetaDataTool
    {
        /// <summary>
        /// Parses a JSON object that defines labels and returns a dictionary mapping label IDs to their corresponding names.
        /// </summary>
        /// <param name="labelJson">The JSON object containing label definitions.</param>
        /// <returns>A dictionary where the keys are label IDs (int) and the values are label names (string).</returns>
        public IDictionary<int, string> parseLableDefinitions(dynamic labelJson)
        {
            var definitions = new Dictionary<int, string>();

            foreach (var label in labelJson?.LABEL_DEFINITIONS_TABLE)
            {
                int labelDefinition = label.ID;
                string labelName = label.NAME;

                definitions.Add(labelDefinition, labelName);
            }

            return definitions;
        }

        /// <summary>
        /// Parses a JSON object to extract label properties for a specific path.
        /// </summary>
        /// <param name="labelJson">The JSON object containing label data for a path.</param>
        /// <param name="isInherited">Indicates whether the labels are inherited from a parent path.</param>
        /// <param name="allLabels">A dictionary of all available labels, mapping label IDs to their names.</param>
        /// <param name="path">The path to which the labels belong.</param>
        /// <returns>A list of <see cref="LabelProperty"/> instances representing the parsed labels for the specified path..</returns>
        public List<LabelProperty> parseLabels(dynamic labelJson, bool isInherited, IDictionary<int, string> allLabels, string path)
        {
            var labels = new List<LabelProperty>();

            foreach ( var label in labelJson.LABELS_TABLE)
            {
                int ID = label.LABEL_;
                string name = allLabels[ID];
                labels.Add(new LabelProperty(path, name, isInherited, false));
            }

            return labels;
        }

        /// <summary>
        /// Parses a JSON object to extract keyword properties for a specific path.
        /// </summary>
        /// <param name="keywordJson">The JSON object containing keyword data for a path.</param>
        /// <param name="isInherited">Indicates whether the keywords are inherited from a parent path.</param>
        /// <param name="path">The path to which the keywords belong.</param>
        /// <returns>A list of <see cref="KeywordProperty"/> instances representing the parsed keywords for the specified path.</returns>
        public List<KeywordProperty> parseKeywords(dynamic keywordJson, bool isInherited, string path)
        {
            var keywords = new List<KeywordProperty>();

            if (keywordJson == null)
            {
                return keywords;
            }

            foreach (var keyword in keywordJson.KEYWORDS_TABLE)
            {
                string name = keyword.KEYWORD;
                keywords.Add(new KeywordProperty(path, name, isInherited, false));
            }

            return keywords;
        }

        /// <summary>
        /// Parses a JSON object to extract tag properties for a specific path.
        /// </summary>
        /// <param name="tagJson">The JSON object containing tag data for a path.</param>
        /// <param name="isInherited">Indicates whether the tags are inherited from a parent path.</param>
        /// <param name="path">The path to which the tags belong.</param>
        /// <returns>A list of <see cref="TagProperty{string}"/> instances representing the parsed tags for the specified path.</returns>
        public List<TagProperty<string>> parseTags(dynamic tagJson, bool isInherited, string path)
        {
            var tags = new List<TagProperty<string>>();

            foreach (var tag in tagJson.TAGS_TABLE)
            {
                string name = tag.NAME;
                string value = tag.VALUE;
                tags.Add(new TagProperty<string>(path, name, value, isInherited, false, false));
            }
            
            return tags;
        }

        /// <summary>
        /// Parses a JSON object to extract keep-on-site definitions, returning a dictionary that maps participant IDs to their site names.
        /// </summary>
        /// <param name="keepOnSiteJson">The JSON object containing keep-on-site definitions.</param>
        /// <returns>A dictionary where the keys are participant IDs (int) and the values are keep-on-site site names (string).</returns>
        public IDictionary<int, string> parseKeepOnSiteDefinitions(dynamic keepOnSiteJson)
        {
            var definitions = new Dictionary<int, string>();

            foreach (var participants in keepOnSiteJson.PARTICIPANTS_TABLE)
            {
                int participantID = participants.ID;
                string siteName = participants.SITE_NAME;

                definitions.Add(participantID, siteName);
            }

            return definitions;
        }
    }
}
