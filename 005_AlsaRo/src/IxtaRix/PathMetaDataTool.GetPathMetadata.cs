using MelbeRa;
using MelbeRa.PropertyTypes;
using Serilog;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using AlsaRo.v2;

namespace AlsaRo.IxtaRix
{
    public partial class PathMetaDataTool
    {
        public PathMetadata GetPathMetadata(String path)
        {
            PathMetadata ret = new PathMetadata();

            dynamic metaExprRes = HstkDriver.INSTANCE.evalExpression(path, expr);

            List<KeyValuePair<int, IHSValue>> colors = parseColors(getJson(metaExprRes, 1, 0));

            ret.Color = new ColorAttributeProperty(path, colors, false, false, false);

            List<KeyValuePair<int, IHSValue>> localColors = parseColors(getJson(metaExprRes, 1, 1));

            ret.LocalColor = new ColorAttributeProperty(path, localColors, false, false, false);

            List<KeyValuePair<int, IHSValue>> inheritedColors = parseColors(getJson(metaExprRes, 1, 2));

            ret.InheritedColor = new ColorAttributeProperty(path, inheritedColors, false, false, false);

            List<KeyValuePair<int, IHSValue>> objectColors = parseColors(getJson(metaExprRes, 1, 3));

            ret.ObjectColor = new ColorAttributeProperty(path, objectColors, false, false, false);

            BoolExprAttributeProperty[] selected = parseBoolExprAttr(metaExprRes, "SELECTED", 2, path);
            ret.Selected = selected[0];
            ret.InheritedSelected = selected[1];
            ret.ObjectSelected = selected[2];

            BoolExprAttributeProperty[] selected2 = parseBoolExprAttr(metaExprRes, "SELECTED2", 3, path);
            ret.Selected2 = selected2[0];
            ret.InheritedSelected2 = selected2[1];
            ret.ObjectSelected2 = selected2[2];

            BoolExprAttributeProperty[] promote = parseBoolExprAttr(metaExprRes, "PROMOTE", 4, path);
            ret.Promote = promote[0];
            ret.InheritedPromote = promote[1];
            ret.ObjectPromote = promote[2];

            BoolExprAttributeProperty[] demote = parseBoolExprAttr(metaExprRes, "DEMOTE", 5, path);
            ret.Demote = demote[0];
            ret.InheritedDemote = demote[1];
            ret.ObjectDemote = demote[2];

            int? rating = getJson(metaExprRes, 0, 0);
            ret.Rating = new RatingAttributeProperty(path, rating == null ? -1 : rating.Value, false, false, false);

            int? importance = getJson(metaExprRes, 0, 1);
            ret.Importance = new ImportanceAttributeProperty(path, importance == null ? -1 : importance.Value, false, false, false);

            IDictionary<int, String> labelDefs = parseLableDefinitions(getJson(metaExprRes, 6, 0));

            foreach(var def in labelDefs)
            {
                ret.AllLabels.Add(new LabelProperty(path, def.Value, false, false));
            }

            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, 6, 1), true, labelDefs, path));

            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, 6, 2), true, labelDefs, path));

            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, 6, 3), false, labelDefs, path));

            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, 7, 0), true, path));

            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, 7, 1), true, path));

            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, 7, 2), false, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, 8, 0), true, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, 8, 1), true, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, 8, 2), false, path));

            IDictionary<int, String> keepOnSites = parseKeepOnSiteDefinitions(getJson(metaExprRes, 9, 0));

            foreach (var def in keepOnSites)
            {
                ret.AllSites.Add(new KeepOnSiteProperty(path, def.Value, false, false));
            }

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, 9, 1), true, keepOnSites, path));

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, 9, 2), true, keepOnSites, path));

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, 9, 3), false, keepOnSites, path));

            return ret;
        }
    }
}
