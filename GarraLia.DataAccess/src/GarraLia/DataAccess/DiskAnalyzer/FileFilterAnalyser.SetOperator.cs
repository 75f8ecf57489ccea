/*
 * Builds the predicate a dynamic filter uses to test items, chosen by the filter's operator name.
 * Each predicate calls the dynamic filter's TargetProperty on an item and compares the result with
 * its Operand. Both are read through the captured dfilter each time the predicate runs, not when
 * it is built. Unknown operator names return true without assigning Operator; matched ones return
 * false.
 */
using System;
using System.Linq;
// ReSharper disable UnusedVariable


namespace GarraLia.DataAccess.DiskAnalyzer
{
    using RemotingSharedLib.Business.SaveSetContent;
    using Utils.Extensions.Core;

    internal partial class FileFilterAnalyser
    {
        protected bool SetOperator(FileFilter filter, dynamic dfilter)
        {
            switch (filter.Operator)
            {
                case "Equal":
                    // Equality is bound at runtime, so the comparison used depends on the actual
                    // types of the property value and Operand.
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg) == dfilter.Operand);
                    break;
                case "NotEqual":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg) != dfilter.Operand);
                    break;
                case "StartsWith":
                    // Case sensitivity of the string operators comes from
                    // StringExtensions.OsPathStringComparison rather than a fixed setting.
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg).StartsWith(dfilter.Operand, StringExtensions.OsPathStringComparison));
                    break;
                case "EndsWith":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg).EndsWith(dfilter.Operand, StringExtensions.OsPathStringComparison));
                    break;
                case "Contains":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => StringExtensions.Contains(dfilter.TargetProperty(arg), dfilter.Operand, StringExtensions.OsPathStringComparison));
                    break;
                case "MatchesWildcard":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => StringExtensions.MatchesWildcard(dfilter.TargetProperty(arg), dfilter.Operand, true));
                    break;
                case "MatchesRegEx":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => StringExtensions.MatchesRegEx(dfilter.TargetProperty(arg), dfilter.Operand, true));
                    break;
                case "LessThan":
                    // Ordering needs runtime types that support the operator; if they lack it, the
                    // binder throws when the predicate is invoked, not here.
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg) < dfilter.Operand);
                    break;
                case "GreaterThan":
                    dfilter.Operator = (Func<dynamic, bool>)(arg => dfilter.TargetProperty(arg) > dfilter.Operand);
                    break;
                default:
                    return true;
            }
            return false;
        }
    }
}
