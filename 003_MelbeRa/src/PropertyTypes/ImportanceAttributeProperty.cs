/*
 * Stores an integer importance under the fixed name "IMPORTANCE" and renders it as a lookup call,
 * e.g. 3 becomes "IMPORTANCE_LOOKUP(3)".
 */
using System;

namespace MelbeRa.PropertyTypes
{
    public class ImportanceAttributeProperty : AttributeProperty<Int32>
    {
        public ImportanceAttributeProperty(String fileName, Int32 value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, "IMPORTANCE", value, isInherited, isImlied, isOverridden)
        {
        }

        public override string UpdateValueExpression()
        {
            return $"IMPORTANCE_LOOKUP({Value})";
        }
    }
}
