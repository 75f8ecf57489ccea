/*
 * Builds one predicate from an array of FileFilter records and applies it to a sequence. A
 * subclass turns each record into a dynamic object with an Operator delegate, and it can call
 * SetOperator to attach a comparison between TargetProperty(arg) and Operand. GetDynamicFilters
 * folds those objects into an include chain and an exclude chain, wraps both in one Operator, and
 * ApplyFilter runs that Operator lazily through Where.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.DataAccess
{
    internal abstract class FileFilterBase
    {
        /// <summary>
        /// The returned object must expose Operator taking an item and returning bool, because the
        /// chain nodes call Rhs.Operator(arg); returning null drops that filter from both chains.
        /// </summary>
        protected abstract dynamic MakeDynamicFilter(FileFilter filter);

        /// <summary>
        /// Null or empty filters return details unchanged; otherwise Where defers filtering, so the
        /// Operator delegates run only when the result is enumerated.
        /// </summary>
        public IEnumerable<T> ApplyFilter<T>(FileFilter[] filters, IEnumerable<T> details)
        {
            if (!filters.IsNullOrEmpty())
            {
                dynamic dfilter = GetDynamicFilters<T>(filters);
                if (dfilter != null)
                    return details.Where(p => (bool)dfilter.Operator(p));
            }

            return details;
        }

        dynamic GetDynamicFilters<T>(FileFilter[] filters)
        {
            dynamic includeFilter = null;
            dynamic excludeFilter = null;

            if (!filters.IsNullOrEmpty())
            {
                // Each filter joins the exclude or include chain according to Exclude, and
                // FilterRule true ANDs it with that chain while false ORs it. Folding is left to
                // right, so include filters A (OR), B (AND), C (OR) become (A && B) || C.
                foreach (var filter in filters)
                {
                    dynamic dfilter = MakeDynamicFilter(filter);
                    if (dfilter != null)
                    {
                        if (filter.Exclude)
                        {
                            if (filter.FilterRule)
                                excludeFilter = AndFilters<T>(excludeFilter, dfilter);
                            else
                                excludeFilter = OrFilters<T>(excludeFilter, dfilter);
                        }
                        else
                        {
                            if (filter.FilterRule)
                                includeFilter = AndFilters<T>(includeFilter, dfilter);
                            else
                                includeFilter = OrFilters<T>(includeFilter, dfilter);
                        }
                    }
                }
            }

            // The closure reads Include and Exclude from the object at call time. An item passes
            // when it matches the include chain, or there is none, and does not match the exclude
            // chain; with no filters at all every item passes.
            dynamic dnamicFilter = new System.Dynamic.ExpandoObject();
            dnamicFilter.Include = includeFilter;
            dnamicFilter.Exclude = excludeFilter;
            dnamicFilter.Operator = new Func<T, bool>(arg =>
            {
                if (dnamicFilter.Exclude == null && dnamicFilter.Include == null)
                    return true;

                if (dnamicFilter.Include == null)
                    return !dnamicFilter.Exclude.Operator(arg);

                if (dnamicFilter.Exclude == null)
                    return dnamicFilter.Include.Operator(arg);

                return dnamicFilter.Include.Operator(arg) && !dnamicFilter.Exclude.Operator(arg);
            });

            return dnamicFilter;
        }

        /// <summary>
        /// Lhs is null for the first filter of a chain, so that node only forwards to Rhs; later
        /// nodes short-circuit, and Rhs runs only when Lhs is false.
        /// </summary>
        dynamic OrFilters<T>(dynamic lhs, dynamic rhs)
        {
            dynamic filter = new System.Dynamic.ExpandoObject();
            filter.Lhs = lhs;
            filter.Rhs = rhs;
            filter.Operator = new Func<T, bool>(arg =>
            {
                if (filter.Lhs == null)
                    return filter.Rhs.Operator(arg);

                return filter.Lhs.Operator(arg) || filter.Rhs.Operator(arg);
            });
            return filter;
        }

        /// <summary>
        /// Same null-Lhs rule as OrFilters, but Rhs runs only when Lhs is true.
        /// </summary>
        dynamic AndFilters<T>(dynamic lhs, dynamic rhs)
        {
            dynamic filter = new System.Dynamic.ExpandoObject();
            filter.Lhs = lhs;
            filter.Rhs = rhs;
            filter.Operator = new Func<T, bool>(arg =>
            {
                if (filter.Lhs == null)
                    return filter.Rhs.Operator(arg);

                return filter.Lhs.Operator(arg) && filter.Rhs.Operator(arg);
            });
            return filter;
        }

        /// <summary>
        /// Stores on dfilter a delegate that reads TargetProperty and Operand from dfilter each
        /// time it runs. Returns true for an unknown operator name, leaving Operator unset, and
        /// false once a delegate is stored.
        /// </summary>
        protected bool SetOperator(FileFilter filter, dynamic dfilter)
        {
            switch (filter.Operator)
            {
                case "Equal":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg) == dfilter.Operand);
                    break;
                case "NotEqual":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg) != dfilter.Operand);
                    break;
                // StartsWith, EndsWith and Contains compare ordinally and ignore case.
                case "StartsWith":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg).StartsWith(dfilter.Operand, StringComparison.OrdinalIgnoreCase)); //ignoring case
                    break;
                case "EndsWith":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg).EndsWith(dfilter.Operand, StringComparison.OrdinalIgnoreCase)); //ignoring case
                    break;
                case "Contains":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        StringExtensions.Contains(dfilter.TargetProperty(arg), dfilter.Operand, StringComparison.OrdinalIgnoreCase)); //ignoring case
                    break;
                case "MatchesWildcard":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        StringExtensions.MatchesWildcard(dfilter.TargetProperty(arg), dfilter.Operand, true));
                    break;
                case "MatchesRegEx":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        StringExtensions.MatchesRegEx(dfilter.TargetProperty(arg), dfilter.Operand, true));
                    break;
                // LessThan and GreaterThan resolve the operator at run time through dynamic
                // binding, so values that cannot be compared throw only when an item is evaluated.
                case "LessThan":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg) < dfilter.Operand);
                    break;
                case "GreaterThan":
                    dfilter.Operator = new Func<dynamic, bool>(arg =>
                        dfilter.TargetProperty(arg) > dfilter.Operand);
                    break;
                default:
                    return true;
            }

            return false;
        }
    }
}
