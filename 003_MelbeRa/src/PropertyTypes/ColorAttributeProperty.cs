/*
 * Holds a list of color-index-to-value pairs under the fixed name "COLORS", renders them as a
 * table expression, and reports which indices have a positive value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeRa.PropertyTypes
{
    public class ColorAttributeProperty : AttributeProperty<List<KeyValuePair<Int32, IHSValue>>>
    {
        public ColorAttributeProperty(String fileName, List<KeyValuePair<Int32, IHSValue>> value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, "COLORS", value, isInherited, isImlied, isOverridden)
        {
            
        }
        public override string UpdateValueExpression()
        {
            // For [(1, 2), (3, 0)] this produces "COLORS_TABLE{ COLOR_LOOKUP(1),
            // 2;COLOR_LOOKUP(3), 0 }".
            String colors = String.Join(";", Value.Select(x => $"COLOR_LOOKUP({x.Key}), {x.Value.ValueAsString()}"));
            return $"COLORS_TABLE{{ {colors} }}";
        }

        public HashSet<Int32> EffectiveColors()
        {
            HashSet<Int32> colors = new HashSet<Int32>();
            if (Value != null)
            {
                foreach (KeyValuePair<Int32, IHSValue> kvp in Value)
                {
                    // Every entry's value must be an HSValue<Int32>; otherwise the as-cast yields
                    // null and the access throws. A null list yields an empty set.
                    if ((kvp.Value as HSValue<Int32>).Value > 0)
                    {
                        colors.Add(kvp.Key);
                    }
                }
            }
            return colors;
        }
    }
}
