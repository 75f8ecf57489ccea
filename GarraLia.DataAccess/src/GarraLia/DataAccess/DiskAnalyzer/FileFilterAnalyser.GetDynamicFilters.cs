/*
 * Builds a composite filter object from a list of file filters. Each filter becomes a dynamic rule
 * and is folded into either an include chain or an exclude chain: it is joined by AND when
 * FilterRule is set and by OR otherwise. The result is an ExpandoObject holding both chains and an
 * Operator delegate. That delegate accepts an item when it matches the include chain, if there is
 * one, and does not match the exclude chain, if there is one.
 */
namespace GarraLia.DataAccess.DiskAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Dynamic;
    using System.Linq.Expressions;

    using GarraLia.RemotingSharedLib.Business.SaveSetContent;
    using GarraLia.Utils.Extensions.Collections;

    /// <summary>
    ///     Analyse the file filters to produce the dynamic filter expression that can be used to check file
    ///     name.
    /// </summary>
    internal partial class FileFilterAnalyser
    {
        /// <summary>
        ///     Converts the <see cref="FileFilter" /> list to dynamic expression object.
        /// </summary>
        /// <typeparam name="T">Generic type argument that represents the object that needs to be excluded or included</typeparam>
        /// <param name="filters">List of <see cref="FileFilter" /> object.</param>
        /// <returns>The dynamic expression object.</returns>
        [SuppressMessage("ReSharper", "BadChildStatementIndent", Justification = "Workaround for ReSharper interpreting \"is true\" expression brackets incorrectly.")]
        [SuppressMessage(
            "ReSharper",
            "UseMethodAny.0",
            Justification = "This cannot be reduced in this code since it invokes the function with dynamic parameter")]
        private dynamic GetDynamicFilters<T>(FileFilter[] filters)
        {
            // A null chain means no rules of that kind yet. The first fold into each chain passes
            // null as the existing chain to AndFilters or OrFilters.
            dynamic includeRules = null;
            dynamic excludeRules = null;
            if (!filters.IsNullOrEmpty())
            {
                foreach (FileFilter filter in filters)
                {
                    dynamic dynamicFilter = this.MakeDynamicFilter(filter);

                    // When MakeDynamicFilter returns null for a filter, that filter is skipped and
                    // both chains stay unchanged.
                    if (dynamicFilter == null)
                    {
                        continue;
                    }

                    // Each new rule is combined with the whole chain built so far, left to right,
                    // so the order of the filters decides the grouping when AND and OR are mixed.
                    if (filter.Exclude)
                    {
                        if (filter.FilterRule)
                        {
                            excludeRules = this.AndFilters<T>(excludeRules, dynamicFilter);
                        }
                        else
                        {
                            excludeRules = this.OrFilters<T>(excludeRules, dynamicFilter);
                        }
                    }
                    else
                    {
                        if (filter.FilterRule)
                        {
                            includeRules = this.AndFilters<T>(includeRules, dynamicFilter);
                        }
                        else
                        {
                            includeRules = this.OrFilters<T>(includeRules, dynamicFilter);
                        }
                    }
                }
            }

            dynamic dfilter = new ExpandoObject();
            dfilter.Include = includeRules;
            dfilter.Exclude = excludeRules;
            // The delegate reads dfilter.Include and dfilter.Exclude each time it runs, not the
            // local chains, so reassigning those properties later changes the result.
            dfilter.Operator = (Func<T, bool>)(arg =>
            {
                if (dfilter.Exclude == null && dfilter.Include == null)
                {
                    // With no rules of either kind, every item is accepted.
                    return true;
                }

                if (dfilter.Include == null)
                {
                    // With only exclusions, the delegate accepts whatever the exclude chain does
                    // not match.
                    return !dfilter.Exclude.Operator(arg);
                }

                if (dfilter.Exclude == null)
                {
                    return dfilter.Include.Operator(arg);
                }

                // Exclusion wins over inclusion here. Because && short-circuits, the exclude chain
                // is evaluated only for items that match the include chain.
                return dfilter.Include.Operator(arg) && !dfilter.Exclude.Operator(arg);
            });
            return dfilter;
        }
    }
}
