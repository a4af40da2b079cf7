/*
 * Builds one HSTK eval expression from three keep-on-site tables and returns the tool's raw JSON
 * output for a given path.
 */
namespace AlsaRo
{
    public class HSPathMetadataTool
    {

        private static string keepOnSiteExp = $"{{PARTICIPANTS, {valueToIdExp("LIST_KEEP_ON_SITES_INHERITED", "SITE")}, {valueToIdExp("LIST_KEEP_ON_SITES_OBJECT", "SITE")}, {valueToIdExp("LIST_KEEP_ON_SITES_LOCAL", "SITE")} }}";

        /// <summary>
        /// The static keepOnSiteExp is initialized at type load, before this instance field, so the
        /// concatenation can use it.
        /// </summary>
        private string pathMetadataExp = $"{{{keepOnSiteExp}}}";

        private static string valueToIdExp(string tableName, string fieldName)
        {
            // Doubled braces produce literal braces. The bracketed count is 0 for an empty table
            // and its row count otherwise.
            return $"{{|::#A=EVAL(EXPRESSION_FROM_TEXT({tableName}[ROW].{fieldName}))}}[ISEMPTY({tableName})?0:ROWS({tableName})]";
        }

        public string GetPathMetadataOutput(string path)
        {
            return HSToolCaller.RunHSTK($"-j eval -e \"{pathMetadataExp}\" {ArgumentQuoting.Quote(path)}");
        }
    }
}
