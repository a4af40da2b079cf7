/*
 * Checks the property model without any share. It covers how HSValue builds and recognises masks,
 * which names each property type accepts, and which properties may be removed. It also covers how
 * equality treats type, path, value and flags, that DeepClone keeps the runtime value types inside
 * a colour table, and the same equality rules for the v2 property classes.
 */
using System.Collections.Generic;
using MelbeRa;
using MelbeRa.PropertyTypes;
using Xunit;
using V2 = MelbeRa.v2;

namespace Dalvara.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ValueMaskNegatesPlainValuesAndExpressions()
        {
            // A plain value is masked by wrapping it in -( ), so 3 becomes "-(3)".
            Assert.Equal("-(3)", new HSValue<int>(3).ValueMask());
            Assert.False(new HSValue<int>(3).IsMask());
            // For an integer the sign decides: -3 is a mask, 3 is not.
            Assert.True(new HSValue<int>(-3).IsMask());
            // For an expression only its inner part is negated, and the result is wrapped for
            // normalising.
            Assert.Equal("#NORMALIZE_EXPRESSION(EXPRESSION(-(A AND B)))", new HSValue<string>("EXPRESSION(A AND B)").ValueMask());
            Assert.True(new HSValue<string>("EXPRESSION(-(A))").IsMask());
            Assert.False(new HSValue<string>("EXPRESSION(A)").IsMask());
            // A null value has no mask and is not one.
            Assert.Null(new HSValue<string>(null).ValueMask());
            Assert.False(new HSValue<string>(null).IsMask());
        }

        [Fact]
        public void NamesFollowEachTypesRule()
        {
            // Labels, sites and attributes refuse a name that starts with '#', and sites refuse an
            // empty name.
            Assert.Throws<System.ArgumentException>(() => new LabelProperty("f", "#urgent"));
            Assert.Throws<System.ArgumentException>(() => new KeepOnSiteProperty("f", ""));
            Assert.Throws<System.ArgumentException>(() => new AttributeProperty<string>("f", "#color", "x"));
            // A '#' anywhere but first is fine for a label, and keywords and tags accept a leading
            // '#'.
            Assert.Equal("urgent#", new LabelProperty("f", "urgent#").Name);
            Assert.Equal("#tag#", new KeywordProperty("f", "#tag#").Name);
            Assert.Equal("#name#", new TagProperty<string>("f", "#name#", "v").Name);
            // An empty keyword name and a null tag name both throw.
            Assert.Throws<System.ArgumentException>(() => new KeywordProperty("f", ""));
            Assert.Throws<System.ArgumentException>(() => new TagProperty<string>("f", null, "v"));
        }

        [Fact]
        public void OnlyLocalOrOverriddenPropertiesCanBeRemoved()
        {
            // A local label can be removed, while an inherited label or an implied keyword cannot.
            Assert.True(new LabelProperty("f", "a").CanBeRemoved);
            Assert.False(new LabelProperty("f", "a", isInherited: true).CanBeRemoved);
            Assert.False(new KeywordProperty("f", "a", isImlied: true).CanBeRemoved);
            // With both flags passed as true, the keyword does not report itself as implied.
            Assert.False(new KeywordProperty("f", "a", true, true).IsImplied);
            Assert.False(new TagProperty<string>("f", "a", "v", isInherited: true).CanBeRemoved);
            // An inherited tag becomes removable once it is overridden.
            Assert.True(new TagProperty<string>("f", "a", "v", isInherited: true, isOverridden: true).CanBeRemoved);
        }

        [Fact]
        public void EqualityKeepsTypesApartForContains()
        {
            var labels = new List<LabelProperty> { new LabelProperty("f", "a") };
            // Path does not count for equality, so a label from another file is found; the
            // inherited flag does count.
            Assert.Contains(new LabelProperty("other", "a"), labels);
            Assert.DoesNotContain(new LabelProperty("f", "a", isInherited: true), labels);
            // Equal names still differ across property types, and a tag's value counts as well.
            Assert.False(new LabelProperty("f", "a").Equals(new KeywordProperty("f", "a")));
            Assert.False(new KeepOnSiteProperty("f", "a").Equals(new LabelProperty("f", "a")));
            Assert.NotEqual(new TagProperty<string>("f", "a", "1"), new TagProperty<string>("f", "a", "2"));
            // Attributes with the same name and value are equal even on different paths.
            Assert.Equal(new AttributeProperty<int>("f", "a", 1), new AttributeProperty<int>("g", "a", 1));
        }

        [Fact]
        public void DeepCloneKeepsColourValueTypes()
        {
            // The table mixes an int value and a string expression, so the clone must keep each
            // value's concrete HSValue type.
            var colors = new List<KeyValuePair<int, IHSValue>>
            {
                new KeyValuePair<int, IHSValue>(1, new HSValue<int>(1)),
                new KeyValuePair<int, IHSValue>(2, new HSValue<string>("EXPRESSION(TRUE)")),
            };
            var metadata = new PathMetadata { Color = new ColorAttributeProperty("f", colors) };
            metadata.Labels.Add(new LabelProperty("f", "a", true));

            // The clone must be a separate object, not the same instance, while its labels still
            // compare equal to the original's.
            var clone = Util.DeepClone(metadata);

            Assert.NotSame(metadata.Color, clone.Color);
            Assert.IsType<HSValue<int>>(clone.Color.Value[0].Value);
            Assert.Equal("EXPRESSION(TRUE)", Assert.IsType<HSValue<string>>(clone.Color.Value[1].Value).Value);
            Assert.Equal(metadata.Labels, clone.Labels);
        }

        [Fact]
        public void V2PropertiesCompareByFieldsTypeAndValue()
        {
            // v2 properties compare with == and hash by their fields, and property type and the
            // inherited flag both count.
            var label = new V2.LabelProperty { Id = 1, Name = "a" };
            Assert.True(label == new V2.LabelProperty { Id = 1, Name = "a" });
            Assert.Equal(label.GetHashCode(), new V2.LabelProperty { Id = 1, Name = "a" }.GetHashCode());
            Assert.False(label.Equals(new V2.KeywordProperty { Id = 1, Name = "a" }));
            Assert.False(label == new V2.LabelProperty { Id = 1, Name = "a", isInherited = true });
            // Tags must match in value too, and a tag never equals an attribute with the same
            // name.
            Assert.True(new V2.TagProperty<string> { Name = "t", Value = "1" } == new V2.TagProperty<string> { Name = "t", Value = "1" });
            Assert.False(new V2.TagProperty<string> { Name = "t", Value = "1" } == new V2.TagProperty<string> { Name = "t", Value = "2" });
            Assert.False(new V2.TagProperty<string> { Name = "t" }.Equals(new V2.AttributeProperty<string> { Name = "t" }));
        }
    }
}
