/*
 * Turns color rules into an expression for the evaluator, and turns evaluator output into color
 * and boolean attribute objects. GetUpdateColorAttribute writes plain and masked color pairs as
 * COLOR_LOOKUP rules inside a COLORS_TABLE expression. It has HstkDriver evaluate that expression
 * against the path and hands the result to parseColors. parseBoolExprAttr reads one table of an
 * evaluated result through getJson and uses getExpression to turn each cell into expression text,
 * giving three BoolExprAttributeProperty objects per attribute.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using AlsaRo.v2;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlsaRo.IxtaRix
{
    public partial class PathMetaDataTool
    {
        public ColorAttributeProperty GetUpdateColorAttribute(
            List<KeyValuePair<int, IHSValue>> colors,
            List<KeyValuePair<int, IHSValue>> maskedColors,
            string path)
        {
            // Each plain color becomes "COLOR_LOOKUP(key), value" from the value's ValueAsString
            // text, and the rules are separated by semicolons; keys 3 and 5 give "COLOR_LOOKUP(3),
            // a;COLOR_LOOKUP(5), b".
            var colorRules = string.Join(
                ";",
               colors.Select(x =>
               string.Format("COLOR_LOOKUP({0}), {1}", x.Key, x.Value.ValueAsString())));

            // Masked colors use the same rule shape but take ValueMask instead of ValueAsString.
            var maskedColorRules = string.Join(
                ";",
                maskedColors.Select(x =>
                                string.Format("COLOR_LOOKUP({0}), {1}", x.Key, x.Value.ValueMask())));

            // Trim strips the "; " joiner left at either end when one list is empty, so plain
            // rules "R" with no masked rules give "R" rather than "R; "; separators in the middle
            // stay.
            var tableRules = $"{colorRules}; {maskedColorRules}".Trim(';', ' ');
            // The doubled braces are escapes in the interpolated string, so the text sent is
            // COLORS_TABLE{ rules } with literal braces.
            var cellExpressions = $"COLORS_TABLE{{ {tableRules} }}";

            dynamic expr = HstkDriver.INSTANCE.evalExpression(path, cellExpressions);
            // The returned property is built from what the evaluator produced for the table, read
            // back through parseColors, not from the input lists directly.
            dynamic exprResult = this.parseColors(expr);

            return new ColorAttributeProperty(path, exprResult);
        }

        public BoolExprAttributeProperty[] parseBoolExprAttr(dynamic exprResult, string attrName, int tableIdx, string path)
        {
            // Each boolean table is read from its first row as three value and expression pairs
            // (default, inherited and object columns); a null value cell becomes false below
            // through GetValueOrDefault.
            bool? defaultCellValue = (bool?)getJson(exprResult, tableIdx, BOOL_ATTR_VALUE_COLUMN_INDEX);
            string defaultCellExpr = getExpression(getJson(exprResult, tableIdx, BOOL_ATTR_LOCAL_COLUMN_INDEX));
            bool? maskedCellValue = (bool?)getJson(exprResult, tableIdx, BOOL_ATTR_INHERITED_VALUE_COLUMN_INDEX);
            string maskedCellExpr = getExpression(getJson(exprResult, tableIdx, BOOL_ATTR_INHERITED_COLUMN_INDEX));
            bool? effectiveCellValue = (bool?)getJson(exprResult, tableIdx, BOOL_ATTR_OBJECT_VALUE_COLUMN_INDEX);
            string effectiveCellExpr = getExpression(getJson(exprResult, tableIdx, BOOL_ATTR_OBJECT_COLUMN_INDEX));

            var defaultAttr = new BoolExprAttributeProperty(path, attrName, defaultCellExpr, defaultCellValue.GetValueOrDefault());
            var maskedAttr = new BoolExprAttributeProperty(path, attrName, maskedCellExpr, maskedCellValue.GetValueOrDefault(), true);
            var fakeEffectiveAttr = new BoolExprAttributeProperty(path, attrName, effectiveCellExpr, effectiveCellValue.GetValueOrDefault(), true);
            // Callers rely on this order: index 0 default, 1 inherited, 2 object; only the last
            // two pass the extra true argument.
            return new BoolExprAttributeProperty[] { defaultAttr, maskedAttr, fakeEffectiveAttr };
        }

        /// <summary>
        /// Returns "TRUE" or "FALSE" for a JSON boolean, "EXPRESSION(text)" for an object carrying
        /// an EXPRESSION member, and null for any other token type, such as a JSON null.
        /// </summary>
        private string getExpression(dynamic exprJson)
        {
            string expression = null;

            var jsonExpr = exprJson as JToken;
            if (jsonExpr.Type == JTokenType.Boolean)
            {
                expression = exprJson.Value ? true.ToString().ToUpper() : false.ToString().ToUpper();
            }
            else if (jsonExpr.Type == JTokenType.Object)
            {
                string exprFormat = "EXPRESSION({0})";
                expression = string.Format(exprFormat, exprJson.EXPRESSION);
            }

            return expression;
        }
    }
}
