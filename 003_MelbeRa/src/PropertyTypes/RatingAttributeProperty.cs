/*
 * Stores an integer rating under the fixed name "RATING" and renders it as a lookup call, e.g. 4
 * becomes "RATING_LOOKUP(4)".
 */
using System;

namespace MelbeRa.PropertyTypes
{
    public class RatingAttributeProperty : AttributeProperty<Int32>
    {
        public RatingAttributeProperty(String fileName, Int32 value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, "RATING", value, isInherited, isImlied, isOverridden)
        {
        }
        public override string UpdateValueExpression()
        {
            return $"RATING_LOOKUP({Value})";
        }
    }
}
