/*
 * Stores a text expression as the value and escapes it when rendered for an update.
 */
using System;

namespace MelbeRa.PropertyTypes
{
    public class ExprAttributeProperty: AttributeProperty<String>
    {
        public ExprAttributeProperty(String fileName, String name, String value, bool isInherited = false, bool isImlied = false, bool isOverridden = false) : base(fileName, name, value, isInherited, isImlied, isOverridden)
        {
        }
        public override string UpdateValueExpression()
        {
            if (!String.IsNullOrEmpty(Value))
            {
                // Each double quote gains a backslash, so a"b becomes a\"b; null and empty values
                // are returned unchanged.
                return Value.Replace(@"""", @"\""");
            }
            return Value;
        }
    }
}
