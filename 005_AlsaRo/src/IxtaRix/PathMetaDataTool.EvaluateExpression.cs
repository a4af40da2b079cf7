/*
 * Evaluates expressions on a path and reaches into evaluator results. evaluateBooleanExpression
 * accepts a bool result directly. An object result is treated as a wrapped expression and
 * evaluated once more inside EVAL(EXPRESSION(...)), and any other outcome throws. getJson is the
 * shared indexer that the other partial files use to pull one cell out of a result.
 */
using MelbeRa;
using MelbeRa.PropertyTypes;
using AlsaRo.v2;
using Newtonsoft.Json.Linq;
using Serilog;
using System;

namespace AlsaRo.IxtaRix
{
    public partial class PathMetaDataTool
    {
        public bool evaluateBooleanExpression(string expr, string path)
        {
            dynamic result = HstkDriver.INSTANCE.evalExpression(path, expr);
            if (result is bool)
            {
                return result;
            }
            else
            {
                // A value type that is not a bool, such as a number, has no EXPRESSION member to
                // unwrap, so it fails at once.
                if (result.GetType().IsValueType)
                {
                    throw new Exception(expr + " is not a boolean expression");
                }
                else
                {
                    string evExpr = result.EXPRESSION;
                    // Only one extra round is tried; a result that is still not a bool after EVAL
                    // is rejected.
                    result = HstkDriver.INSTANCE.evalExpression(path, "EVAL(EXPRESSION(" + evExpr + "))");
                    if (result is bool)
                    {
                        return result;
                    }
                    else
                    {
                        throw new Exception(expr + " is not a boolean expression");
                    }
                }
            }
        }

        private dynamic getJson(dynamic exprResult, int tableIndex, int columnIndex)
        {
            // Indexes result element 0, then the table, then that table's first row, then the
            // column, so only row 0 of any table is read.
            return exprResult[0][tableIndex][0][columnIndex];
        }
    }
}
