/*
 * These tests exercise the metadata tools end to end on a small share that has a folder, Docs,
 * with a file below it, File. Most tests first write metadata through the master CRUD tool,
 * usually on the folder by way of SetOnFolder. They then read it back on the file to check that
 * folder values arrive marked as inherited and that local values hide or mask them. The other
 * tests check the share's name lists and attribute types, boolean expression evaluation, the raw
 * path metadata output, the v2 driver, and how a failing command surfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRo;
using AlsaRo.IxtaRix;
using AlsaRo.v2;
using MelbeRa;
using MelbeRa.PropertyTypes;
using Newtonsoft.Json.Linq;
using Xunit;
using V2 = MelbeRa.v2;

namespace Dalvara.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with its own TestShare, and
    /// Dispose releases it when the test ends.
    /// </summary>
    public class AlsaRoTests : IDisposable
    {
        readonly TestShare share = new TestShare();
        readonly HSMasterCRUDTool master = HSMasterCRUDTool.getInstance();
        readonly PathMetaDataTool tool = new PathMetaDataTool();

        public void Dispose() => share.Dispose();

        /// <summary>
        /// Turns a flat list of id, value pairs into colour entries. Colors(1, 1, 2, 1) gives ids 1
        /// and 2, each with value 1. Colors() gives an empty list, and an odd last number is
        /// dropped by the integer halving.
        /// </summary>
        internal static List<KeyValuePair<int, IHSValue>> Colors(params int[] idValuePairs) =>
            Enumerable.Range(0, idValuePairs.Length / 2)
                .Select(i => new KeyValuePair<int, IHSValue>(idValuePairs[2 * i], new HSValue<int>(idValuePairs[2 * i + 1]))).ToList();

        // On docs/: label Review, keyword k, tag owner=ann, site London, colours 1 and 2, SELECTED TRUE.
        void SetOnFolder()
        {
            master.CreateProperty(new LabelProperty(share.Docs, "Review"));
            master.CreateProperty(new KeywordProperty(share.Docs, "k"));
            master.CreateProperty(new TagProperty<string>(share.Docs, "owner", "ann"));
            master.CreateProperty(new KeepOnSiteProperty(share.Docs, "London"));
            // Colours 1 and 2 go to the folder with an empty second list, so neither is masked
            // there, as the file's inherited colours show later.
            master.UpdateProperty(tool.GetUpdateColorAttribute(Colors(1, 1, 2, 1), Colors(), share.Docs), share.Docs);
            master.UpdateProperty(new BoolExprAttributeProperty(share.Docs, "SELECTED", "TRUE", true), share.Docs);
        }

        [Fact]
        public void GetPathMetadataTellsLocalFromInherited()
        {
            SetOnFolder();
            master.CreateProperty(new LabelProperty(share.File, "Urgent"));
            master.CreateProperty(new KeywordProperty(share.File, "mine"));
            master.CreateProperty(new TagProperty<string>(share.File, "state", "draft"));
            master.CreateProperty(new KeepOnSiteProperty(share.File, "Paris"));
            master.UpdateProperty(new RatingAttributeProperty(share.File, 4), share.File);
            master.UpdateProperty(new ImportanceAttributeProperty(share.File, 2), share.File);
            master.UpdateProperty(new BoolExprAttributeProperty(share.File, "PROMOTE", "EXPRESSION(NOT FALSE)", true), share.File);
            // The file sets colour 3 and puts colour 1 in the second list, which comes back as a
            // mask after the set entry in LocalColor. The effective colours are then the local 3
            // and the inherited 2, while the inherited set still holds 1 and 2.
            master.UpdateProperty(tool.GetUpdateColorAttribute(Colors(3, 1), Colors(1, 1), share.File), share.File);

            var m = tool.GetPathMetadata(share.File);

            // AllLabels has the local Urgent before the inherited Review. Labels, Keywords, Tags
            // and KeepOnSites below each expect the inherited entry first, marked by the extra
            // true argument.
            Assert.Equal(new[] { "Urgent", "Review" }, m.AllLabels.Select(l => l.Name));
            Assert.Equal(new[] { new LabelProperty(share.File, "Review", true), new LabelProperty(share.File, "Urgent") }, m.Labels);
            Assert.Equal(new[] { new KeywordProperty(share.File, "k", true), new KeywordProperty(share.File, "mine") }, m.Keywords);
            Assert.Equal(new[] { new TagProperty<string>(share.File, "owner", "ann", true), new TagProperty<string>(share.File, "state", "draft") }, m.Tags);
            Assert.Equal(new[] { "London", "Paris" }, m.AllSites.Select(s => s.Name));
            Assert.Equal(new[] { new KeepOnSiteProperty(share.File, "London", true), new KeepOnSiteProperty(share.File, "Paris") }, m.KeepOnSites);
            Assert.Equal(4, m.Rating.Value);
            Assert.Equal(2, m.Importance.Value);
            Assert.Equal(new[] { 2, 3 }, m.Color.EffectiveColors().OrderBy(c => c));
            Assert.Equal(new[] { 3, 1 }, m.LocalColor.Value.Select(c => c.Key));
            Assert.True(m.LocalColor.Value[1].Value.IsMask());
            Assert.Equal(new[] { 1, 2 }, m.InheritedColor.EffectiveColors().OrderBy(c => c));
            Assert.Empty(m.ObjectColor.Value);
            // SELECTED is set only on the folder. The file's own value is null and the inherited
            // text is TRUE, yet ExpressionValue still evaluates to true from what the file
            // inherits.
            Assert.Null(m.Selected.Value);
            Assert.Equal("TRUE", m.InheritedSelected.Value);
            Assert.True(m.Selected.ExpressionValue);
            // PROMOTE keeps its expression text as its value, while ExpressionValue gives the
            // result, and NOT FALSE is true.
            Assert.Equal("EXPRESSION(NOT FALSE)", m.Promote.Value);
            Assert.True(m.Promote.ExpressionValue);
            // DEMOTE is never set, so both its own value and its object value are null.
            Assert.Null(m.Demote.Value);
            Assert.Null(m.ObjectDemote.Value);
        }

        [Fact]
        public void MasterToolChangesShowInTheNextLoad()
        {
            SetOnFolder();
            // Every folder item that SetOnFolder made is removed, then SELECTED and the colours
            // are replaced, so the next load must show only these changes.
            master.DeleteProperty(new LabelProperty(share.Docs, "Review"));
            master.DeleteProperty(new KeywordProperty(share.Docs, "k"));
            master.DeleteProperty(new TagProperty<string>(share.Docs, "owner", "ann"));
            master.DeleteProperty(new KeepOnSiteProperty(share.Docs, "London"));
            // UpdateProperty on a tag name that is not there yet adds it; owner was deleted above,
            // so state is the only tag.
            master.UpdateProperty(new TagProperty<string>(share.Docs, "state", "final"), share.Docs);
            master.UpdateProperty(new BoolExprAttributeProperty(share.Docs, "SELECTED", "FALSE", false), share.Docs);
            // An empty first list with colour 1 in the second leaves no effective colour at all,
            // so colour 2 from SetOnFolder is not kept by this update either.
            master.UpdateProperty(tool.GetUpdateColorAttribute(Colors(), Colors(1, 1), share.Docs), share.Docs);

            var m = tool.GetPathMetadata(share.Docs);

            Assert.Empty(m.Labels);
            Assert.Empty(m.Keywords);
            Assert.Empty(m.KeepOnSites);
            Assert.Equal(new[] { new TagProperty<string>(share.Docs, "state", "final") }, m.Tags);
            Assert.Equal("FALSE", m.Selected.Value);
            Assert.Empty(m.Color.EffectiveColors());
        }

        [Fact]
        public void ToolsReadAndListWithInheritedMarked()
        {
            SetOnFolder();
            master.UpdateProperty(new AttributeProperty<string>(share.File, "NOTE", "hi"), share.File);

            // ReadProperty gives the file's own NOTE and, for owner, the value the file inherits
            // from the folder.
            Assert.Equal("hi", ((AttributeProperty<string>)MetadataPropertyExtenstions.AttributeCRUDTool.ReadProperty("NOTE", share.File)).Value);
            Assert.Equal("ann", ((TagProperty<string>)MetadataPropertyExtenstions.TagCRUDTool.ReadProperty("owner", share.File)).Value);
            // Each kind's tool lists the one folder item as inherited, because the file has none
            // of its own.
            Assert.Equal(new MetadataProperty[] { new LabelProperty(share.File, "Review", true) }, MetadataPropertyExtenstions.LabelCRUDTool.MetadataProperties(share.File));
            Assert.Equal(new MetadataProperty[] { new TagProperty<string>(share.File, "owner", "ann", true) }, MetadataPropertyExtenstions.TagCRUDTool.MetadataProperties(share.File));
            Assert.Equal(new MetadataProperty[] { new KeywordProperty(share.File, "k", true) }, MetadataPropertyExtenstions.KeywordCRUDTool.MetadataProperties(share.File));
            Assert.Equal(new MetadataProperty[] { new KeepOnSiteProperty(share.File, "London", true) }, MetadataPropertyExtenstions.KeepOnSiteCRUDTool.MetadataProperties(share.File));

            // The master's list mixes every kind, and the bool attribute SELECTED appears in it as
            // a string attribute holding TRUE.
            var all = master.MetadataProperties(share.File);
            Assert.Contains(new AttributeProperty<string>(share.File, "NOTE", "hi"), all);
            Assert.Contains(new AttributeProperty<string>(share.File, "SELECTED", "TRUE"), all);
            Assert.Contains(new LabelProperty(share.File, "Review", true), all);

            master.UpdateProperty(new AttributeProperty<string>(share.File, "NOTE", "Ann's"), share.File);
            master.UpdateProperty(new TagProperty<string>(share.File, "owner", "Bob's"), share.File);
            Assert.Equal("Ann's", ((AttributeProperty<string>)MetadataPropertyExtenstions.AttributeCRUDTool.ReadProperty("NOTE", share.File)).Value);
            Assert.Equal("Bob's", ((TagProperty<string>)MetadataPropertyExtenstions.TagCRUDTool.ReadProperty("owner", share.File)).Value);
            master.UpdateProperty(new AttributeProperty<string>(share.File, "NOTE", null), share.File);
            Assert.Equal("", ((AttributeProperty<string>)MetadataPropertyExtenstions.AttributeCRUDTool.ReadProperty("NOTE", share.File)).Value);
        }

        [Fact]
        public void NameListsAndAttributeTypes()
        {
            // Nothing is set in this test, so these lists and types come from the share's
            // definitions alone.
            Assert.Equal(new[] { "Urgent", "Review" }, new LabelProperty(share.File, "x").GetNameSeletionList());
            Assert.Equal(new[] { "RATING", "IMPORTANCE", "SELECTED", "COLORS", "NOTE" }, new AttributeProperty<object>(share.File, "x", null).GetNameSeletionList());
            Assert.Equal(new[] { "London", "Paris" }, MetadataPropertyExtenstions.KeepOnSiteCRUDTool.GetNameSeletionList(share.File));
            Assert.Equal(typeof(bool), MetadataPropertyExtenstions.AttributeCRUDTool.GetDataTypeForProperty(share.File, "SELECTED"));
            Assert.Equal(typeof(Array), MetadataPropertyExtenstions.AttributeCRUDTool.GetDataTypeForProperty(share.File, "COLORS"));
        }

        [Fact]
        public void BooleanExpressionsAreEvaluated()
        {
            master.UpdateProperty(new RatingAttributeProperty(share.File, 4), share.File);
            // With RATING 4, 4 > 3 is true. Then 4 * 2 - 1 = 7, and 7 <= 6 is false, so NOT gives
            // true, FALSE OR true is true, and the AND is true. NOT takes a whole comparison, not
            // just the next value.
            Assert.True(tool.evaluateBooleanExpression("GET_ATTRIBUTE('RATING') > 3 AND (FALSE OR NOT GET_ATTRIBUTE('RATING') * 2 - 1 <= 6)", share.File));
            // An EXPRESSION(...) wrapper is evaluated as well, and 4 = 3 is false.
            Assert.False(tool.evaluateBooleanExpression("EXPRESSION(GET_ATTRIBUTE('RATING') = 3)", share.File));
            Assert.Contains("is not a boolean expression", Assert.Throws<Exception>(() => tool.evaluateBooleanExpression("GET_ATTRIBUTE('RATING') + 1", share.File)).Message);
            Assert.Contains("cannot compare", Assert.Throws<Exception>(() => tool.evaluateBooleanExpression("GET_ATTRIBUTE('RATING') > '3'", share.File)).Message);

            // The stored expression is evaluated again on load, against the rating of 2 set after
            // it, so 2 > 3 gives false.
            master.UpdateProperty(new BoolExprAttributeProperty(share.File, "PROMOTE", "EXPRESSION(GET_ATTRIBUTE('RATING') > 3)", true), share.File);
            master.UpdateProperty(new RatingAttributeProperty(share.File, 2), share.File);
            Assert.False(tool.GetPathMetadata(share.File).Promote.ExpressionValue);
        }

        [Fact]
        public void PathMetadataToolGivesKeepOnSites()
        {
            SetOnFolder();
            // Only London is set, and only on the folder, yet the file's answer carries it: its
            // name in the participants table and its id 1 in the list at index 1.
            var answer = JArray.Parse(new HSPathMetadataTool().GetPathMetadataOutput(share.File));
            var row = answer[0][0][0];
            Assert.Equal("London", (string)row[0]["PARTICIPANTS_TABLE"][0]["SITE_NAME"]);
            Assert.Equal(new[] { 1 }, row[1][0].ToObject<int[]>());
            Assert.Empty(row[3][0]);
        }

        [Fact]
        public void V2DriverWorksThroughHs()
        {
            var driver = HstkDriver.INSTANCE;
            var label = new V2.LabelProperty { Name = "Urgent" };
            var tag = new V2.TagProperty<string> { Name = "t" };
            // The label and the tag go on the folder. The file then sees the label as inherited
            // with id 1, and the tag's value as an empty text, since no value was given.
            driver.CreateProperty(share.Docs, label);
            driver.UpdateProperty(share.Docs, tag);
            Assert.True(driver.IsExists(share.File, label));
            Assert.Equal(new[] { new V2.LabelProperty { Id = 1, Name = "Urgent", isInherited = true } }, driver.GetAll<V2.LabelProperty>(share.File, V2.PropertyType.LABEL));
            Assert.Equal("", driver.GetValue<V2.TagProperty<string>, string>(share.File, tag));
            Assert.Equal(7L, driver.evalExpression(share.File, "IMPORTANCE_LOOKUP(7)"));
            // Once the label is deleted from the folder, the file no longer finds it.
            driver.DeleteProperty(share.Docs, label);
            Assert.False(driver.IsExists(share.File, label));
            Assert.Throws<NotImplementedException>(() => driver.GetAvailable<V2.LabelProperty>(share.File, V2.PropertyType.LABEL));
        }

        [Fact]
        public void FailuresThrowWithExitCodeAndMessage()
        {
            var e = Assert.Throws<Exception>(() => master.CreateProperty(new LabelProperty(share.File, "Nope")));
            Assert.Contains("Exit code: 1", e.Message);
            Assert.Contains("unknown label: Nope", e.Message);
            // The temporary folder lies on no share, so reading its metadata must throw.
            Assert.Throws<Exception>(() => tool.GetPathMetadata(System.IO.Path.GetTempPath()));
        }
    }
}
