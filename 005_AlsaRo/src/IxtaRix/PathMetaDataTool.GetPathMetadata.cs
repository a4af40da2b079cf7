/*
 * Builds a PathMetadata for one path from a single evaluation of the class's expr expression,
 * whose result holds one table per kind of metadata. Each getJson call picks a table and column
 * from that result, and the parse helpers in the other partial files turn the cell into property
 * objects. Colors and the four boolean attributes are filled first, then rating and importance,
 * then labels, keywords, tags and keep-on-site sites. Labels and sites need their definition
 * tables parsed first, because the per-path columns hold IDs that are looked up in them.
 */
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

            // One evaluation serves every field below, so all of them are read from this same
            // result.
            dynamic metaExprRes = HstkDriver.INSTANCE.evalExpression(path, expr);

            // The four color columns give the effective, local, inherited and object colors; each
            // becomes its own ColorAttributeProperty with all three flags false.
            List<KeyValuePair<int, IHSValue>> colors = parseColors(getJson(metaExprRes, COLOR_TABLE_INDEX, COLOR_EFFECTIVE_COLUMN_INDEX));

            ret.Color = new ColorAttributeProperty(path, colors, false, false, false);

            List<KeyValuePair<int, IHSValue>> localColors = parseColors(getJson(metaExprRes, COLOR_TABLE_INDEX, COLOR_LOCAL_COLUMN_INDEX));

            ret.LocalColor = new ColorAttributeProperty(path, localColors, false, false, false);

            List<KeyValuePair<int, IHSValue>> inheritedColors = parseColors(getJson(metaExprRes, COLOR_TABLE_INDEX, COLOR_INHERITED_COLUMN_INDEX));

            ret.InheritedColor = new ColorAttributeProperty(path, inheritedColors, false, false, false);

            List<KeyValuePair<int, IHSValue>> objectColors = parseColors(getJson(metaExprRes, COLOR_TABLE_INDEX, COLOR_OBJECT_COLUMN_INDEX));

            ret.ObjectColor = new ColorAttributeProperty(path, objectColors, false, false, false);

            // parseBoolExprAttr returns default, inherited and object entries in that order, which
            // the index assignments here depend on.
            BoolExprAttributeProperty[] selected = parseBoolExprAttr(metaExprRes, "SELECTED", SELECTED_TABLE_INDEX, path);
            ret.Selected = selected[0];
            ret.InheritedSelected = selected[1];
            ret.ObjectSelected = selected[2];

            BoolExprAttributeProperty[] selected2 = parseBoolExprAttr(metaExprRes, "SELECTED2", SELECTED2_TABLE_INDEX, path);
            ret.Selected2 = selected2[0];
            ret.InheritedSelected2 = selected2[1];
            ret.ObjectSelected2 = selected2[2];

            BoolExprAttributeProperty[] promote = parseBoolExprAttr(metaExprRes, "PROMOTE", PROMOTE_TABLE_INDEX, path);
            ret.Promote = promote[0];
            ret.InheritedPromote = promote[1];
            ret.ObjectPromote = promote[2];

            BoolExprAttributeProperty[] demote = parseBoolExprAttr(metaExprRes, "DEMOTE", DEMOTE_TABLE_INDEX, path);
            ret.Demote = demote[0];
            ret.InheritedDemote = demote[1];
            ret.ObjectDemote = demote[2];

            // A null cell is stored as -1, so a missing rating or importance is recorded as -1.
            int? rating = getJson(metaExprRes, ATTRIBUTE_TABLE_INDEX, ATTRIBUTE_RATING_COLUMN_INDEX);
            ret.Rating = new RatingAttributeProperty(path, rating == null ? -1 : rating.Value, false, false, false);

            int? importance = getJson(metaExprRes, ATTRIBUTE_TABLE_INDEX, ATTRIBUTE_IMPORTANCE_COLUMN_INDEX);
            ret.Importance = new ImportanceAttributeProperty(path, importance == null ? -1 : importance.Value, false, false, false);

            // AllLabels receives every defined label whatever the path carries, while Labels below
            // gets only those present in the path's columns.
            IDictionary<int, String> labelDefs = parseLableDefinitions(getJson(metaExprRes, LABEL_TABLE_INDEX, LABEL_DEFINITIONS_COLUMN_INDEX));

            foreach(var def in labelDefs)
            {
                ret.AllLabels.Add(new LabelProperty(path, def.Value, false, false));
            }

            // Inherited and object columns are flagged as inherited and the local column is not;
            // entries are appended in inherited, object, local order, and each ID must be a key of
            // labelDefs.
            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, LABEL_TABLE_INDEX, LABEL_INHERITED_COLUMN_INDEX), true, labelDefs, path));

            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, LABEL_TABLE_INDEX, LABEL_OBJECT_COLUMN_INDEX), true, labelDefs, path));

            ret.Labels.AddRange(parseLabels(getJson(metaExprRes, LABEL_TABLE_INDEX, LABEL_LOCAL_COLUMN_INDEX), false, labelDefs, path));

            // Keywords and tags follow the same column order and inherited flags, but carry their
            // text directly and need no definition table.
            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, KEYWORD_TABLE_INDEX, KEYWORD_INHERITED_COLUMN_INDEX), true, path));

            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, KEYWORD_TABLE_INDEX, KEYWORD_OBJECT_COLUMN_INDEX), true, path));

            ret.Keywords.AddRange(parseKeywords(getJson(metaExprRes, KEYWORD_TABLE_INDEX, KEYWORD_LOCAL_COLUMN_INDEX), false, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, TAG_TABLE_INDEX, TAG_INHERITED_COLUMN_INDEX), true, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, TAG_TABLE_INDEX, TAG_OBJECT_COLUMN_INDEX), true, path));

            ret.Tags.AddRange(parseTags(getJson(metaExprRes, TAG_TABLE_INDEX, TAG_LOCAL_COLUMN_INDEX), false, path));

            // Site definitions map participant IDs to site names; AllSites lists each of them, and
            // the three columns below resolve their IDs against this map with the same inherited
            // flags as labels.
            IDictionary<int, String> keepOnSites = parseKeepOnSiteDefinitions(getJson(metaExprRes, KEEP_ON_SITE_TABLE_INDEX, KEEP_ON_SITE_PARTICIPANTS_COLUMN_INDEX));

            foreach (var def in keepOnSites)
            {
                ret.AllSites.Add(new KeepOnSiteProperty(path, def.Value, false, false));
            }

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, KEEP_ON_SITE_TABLE_INDEX, KEEP_ON_SITE_INHERITED_COLUMN_INDEX), true, keepOnSites, path));

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, KEEP_ON_SITE_TABLE_INDEX, KEEP_ON_SITE_OBJECT_COLUMN_INDEX), true, keepOnSites, path));

            ret.KeepOnSites.AddRange(parseKeepOnSites(getJson(metaExprRes, KEEP_ON_SITE_TABLE_INDEX, KEEP_ON_SITE_LOCAL_COLUMN_INDEX), false, keepOnSites, path));

            return ret;
        }
    }
}
