/*
 * Converts evaluator JSON into keep-on-site properties and color pairs. parseColors accepts either
 * a bare array of [color, applicability] pairs or an object with a COLORS_TABLE of COLOR and COUNT
 * rows. getColorWithApplicabilty wraps each applicability token in an HSValue whose type follows
 * the token type. parseKeepOnSites turns an array of site IDs into properties by looking each ID
 * up in a definitions map.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace AlsaRo.IxtaRix
{
    public partial class PathMetaDataTool
    {

        public List<KeepOnSiteProperty> parseKeepOnSites(dynamic keepOnSiteJson, bool isInherited, IDictionary<int, string> allSites, string path)
        {
            List<KeepOnSiteProperty> ret = new List<KeepOnSiteProperty>();
            // Only the first element of the cell is read, and it must convert to an int array;
            // each ID must exist in allSites or the lookup throws KeyNotFoundException.
            int[] keepOnSiteIdsArray = keepOnSiteJson[0].ToObject<int[]>();
            foreach (int i in keepOnSiteIdsArray)
            {
                string siteName = allSites[i];
                ret.Add(new KeepOnSiteProperty(path, siteName, isInherited, false));

            }
            return ret;
        }

        public List<KeyValuePair<int, IHSValue>> parseColors(dynamic colorsJson)
        {
            List<KeyValuePair<int, IHSValue>> ret = new List<KeyValuePair<int, IHSValue>>();
            // A null cell yields an empty list, so a path without colors gets an empty color
            // property.
            if (colorsJson == null)
            {
                return ret;
            }
            if (colorsJson.Type == JTokenType.Array)
            {
                foreach (dynamic cj in colorsJson)
                {
                    // Empty pair arrays are skipped; otherwise element 0 is the color number and
                    // element 1 its applicability.
                    if (cj.Count > 0)
                    {
                        int color = (int)cj[0];
                        JToken applicability = cj[1] as JToken;
                        ret.Add(getColorWithApplicabilty(color, applicability));
                    }
                }
            } else
            {
                // In the table form the COUNT field holds the applicability.
                foreach (dynamic cj in colorsJson.COLORS_TABLE)
                {
                    int color = (int)cj.COLOR;
                    JToken applicability = cj.COUNT as JToken;
                    ret.Add(getColorWithApplicabilty(color, applicability));

                }
                return ret;

            }
            return ret;
        }
        /// <summary>
        /// Integers become HSValue&lt;int&gt; and booleans HSValue&lt;bool&gt;. Objects become a
        /// string: "EXPRESSION(x)" when the object has an EXPRESSION member, as {"EXPRESSION":"x"}
        /// does, otherwise the object's JSON text. Any other token type falls through to its
        /// ToString text.
        /// </summary>
        private KeyValuePair<int, IHSValue> getColorWithApplicabilty(int color, JToken applicability)
        {
            dynamic appExpr = applicability;
            switch (applicability.Type)
            {
                case JTokenType.Integer:
                    HSValue<int> iv = new HSValue<int>(applicability.Value<int>());
                    return new KeyValuePair<int, IHSValue>(color, iv);

                case JTokenType.Object:
                    string expressionStr;
                    if (appExpr.EXPRESSION != null)
                    {
                        expressionStr = string.Format("EXPRESSION({0})", appExpr.EXPRESSION);
                    }
                    else
                    {
                        expressionStr = string.Format("{0}", appExpr.ToString());
                    }
                    HSValue<string> hsVal = new HSValue<string>(expressionStr);
                    return new KeyValuePair<int, IHSValue>(color, hsVal);

                case JTokenType.Boolean:

                    HSValue<bool> bvExpr = new HSValue<bool>(applicability.Value<bool>());
                    return new KeyValuePair<int, IHSValue>(color, bvExpr);
            }

            //Default (if unknown)
            HSValue<string> defVal = new HSValue<string>(applicability.ToString() ?? "");
            return new KeyValuePair<int, IHSValue>(color, defVal);

        }

    }
}
