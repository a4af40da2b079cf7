/*
 * Adds a boolean result next to the expression text it inherits; the result is a public mutable
 * field set from the constructor.
 */
using System;

namespace MelbeRa.PropertyTypes
{
    public class BoolExprAttributeProperty: ExprAttributeProperty
    {
        public bool ExpressionValue;
        public BoolExprAttributeProperty(string fileName, string name, string value, Boolean expressionValue, bool isInherited = false, bool isImlied = false, bool isOverridden = false): base(fileName, name, value, isInherited, isImlied, isOverridden)
        {
            ExpressionValue = expressionValue;
        }
    }
}
