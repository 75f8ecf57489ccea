/*
 * Builds expression trees that decide whether a filterable item passes a set of include and
 * exclude file filters, and checks filters for errors. Each public builder creates one item
 * parameter and hands the filters to MakeIncludeExcludeFilter. That method asks
 * MakeFileFolderFilter for an include part and an exclude part, and each part ORs together
 * per-filter expressions from the private MakeFilterExpression. A per-filter expression looks up
 * its criteria in reflected property tables and its operator among ExpressionType comparisons,
 * StringOperators methods or the "Type" extension matcher. GetFilterErrors follows the same rules
 * but collects error keys instead of throwing, and the only shared state is the static reflection
 * caches built once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.Preferences;
using JetBrains.Annotations;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using System.Linq.Expressions;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using System.Reflection;
using GarraLia.Localization;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    public static class FileFilterHelper
    {
        #region Parsing

        /// <summary>
        /// Its public static methods are collected into _knownStringMethods by name, so a filter's
        /// Operator text such as "StartsWith" picks the method. Each takes the item property, the
        /// operand and a comparison mode, which is the shape the Expression.Call in
        /// MakeFilterExpression passes.
        /// </summary>
        private static class StringOperators
        {
            public static bool StartsWith(string s, string prefix, StringComparison comparisonType)
            {
                return s.StartsWith(prefix, comparisonType);
            }

            public static bool EndsWith(string s, string suffix, StringComparison comparisonType)
            {
                return s.EndsWith(suffix, comparisonType);
            }

            public static bool Contains(string s, string substring, StringComparison comparisonType)
            {
                return s.Contains(substring, comparisonType);
            }

            /// <summary>
            /// Ignore-case modes are handled by upper-casing both sides before the wildcard match.
            /// Current culture uses ToUpper, and invariant or ordinal uses ToUpperInvariant. Any
            /// other mode leaves the strings as they are.
            /// </summary>
            public static bool MatchesWildcard(string s, string pattern, StringComparison comparisonType)
            {
                switch (comparisonType)
                {
                    case StringComparison.CurrentCultureIgnoreCase:
                        s = s.ToUpper();
                        pattern = pattern.ToUpper();
                        break;
                    case StringComparison.InvariantCultureIgnoreCase:
                    case StringComparison.OrdinalIgnoreCase:
                        s = s.ToUpperInvariant();
                        pattern = pattern.ToUpperInvariant();
                        break;
                }
                return s.MatchesWildcard(pattern);
            }

            /// <summary>
            /// All three ignore-case modes map to the case-insensitive overload, and every other
            /// mode maps to the default overload.
            /// </summary>
            public static bool MatchesRegEx(string s, string pattern, StringComparison comparisonType)
            {
                switch (comparisonType)
                {
                    case StringComparison.CurrentCultureIgnoreCase:
                    case StringComparison.InvariantCultureIgnoreCase:
                    case StringComparison.OrdinalIgnoreCase:
                        return s.MatchesRegEx(pattern, true);
                    default:
                        return s.MatchesRegEx(pattern);
                }
            }
        }

        /// <summary>
        /// Criteria names a filter may use are the public properties of IFilterable and
        /// IFilterableFile, minus IsFilterable, which gates filtering itself. Lookup is
        /// case-insensitive, so "size" and "Size" both resolve. "Type" is not in this table and is
        /// special-cased wherever criteria are checked.
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> _knownProperties =
            typeof(IFilterable).GetProperties().Union(typeof(IFilterableFile).GetProperties())
                .Where(p => p.Name != "IsFilterable")
                .ToDictionary(p => p.Name, p => p, StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Operator names are matched case-insensitively against the StringOperators methods.
        /// DeclaredOnly keeps inherited object methods such as Equals out of the table.
        /// </summary>
        private static readonly Dictionary<string, MethodInfo> _knownStringMethods =
            typeof(StringOperators).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
                .ToDictionary(m => m.Name, m => m, StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// MatchAnyExtension is private, so it is found here by reflection and then called from the
        /// compiled expression for "Type" filters.
        /// </summary>
        private static readonly MethodInfo _matchAnyExtensionMethod =
            typeof(FileFilterHelper).GetMethod("MatchAnyExtension", BindingFlags.Static | BindingFlags.NonPublic);

        #endregion

        /// <summary>
        /// Compiles the tree from MakeFilterExpression, keeping the filters in the order given.
        /// </summary>
        public static Predicate<IFilterable> MakePredicate(
            [NotNull] IEnumerable<FileFilter> filters,
            [NotNull] IEnumerable<FileGroup> fileGroups)
        {
            return MakeFilterExpression(filters, fileGroups).Compile();
        }

        public static Expression<Predicate<IFilterable>> MakeFilterExpression(
            [NotNull] IEnumerable<FileFilter> filters,
            [NotNull] IEnumerable<FileGroup> fileGroups)
        {
            var param = Expression.Parameter(typeof(IFilterable), "item");

            var filter = MakeIncludeExcludeFilter(filters, fileGroups, param);

            var exp = Expression.Lambda<Predicate<IFilterable>>(filter, param);

            return exp;
        }

        /// <summary>
        /// The result is include AND NOT exclude. A side with no filters drops out, and with no
        /// filters at all every item passes. Items whose IsFilterable is false skip the whole test
        /// and always return true.
        /// </summary>
        private static Expression MakeIncludeExcludeFilter(
            [NotNull] IEnumerable<FileFilter> filters,
            [NotNull] IEnumerable<FileGroup> fileGroups,
            ParameterExpression itemParam)
        {
            var includeFilters = MakeFileFolderFilter(filters, fileGroups, itemParam, false);
            var excludeFilters = MakeFileFolderFilter(filters, fileGroups, itemParam, true);

            Expression result = Expression.Constant(true, typeof (bool));
            if (includeFilters != null && excludeFilters != null)
            {
                result = Expression.AndAlso(includeFilters, Expression.Not(excludeFilters));
            }
            else if (includeFilters != null)
            {
                result = includeFilters;
            }
            else if (excludeFilters != null)
            {
                result = Expression.Not(excludeFilters);
            }

            result = Expression.Condition(Expression.Property(itemParam, "IsFilterable"), result,
                                          Expression.Constant(true, typeof (bool)));
            return result;
        }

        /// <summary>
        /// Builds the OR of all filters with the given Exclude flag, split by target type, or
        /// returns null when no filter matches the flag. A filter targeting Any is placed in both
        /// the file chain and the directory chain.
        /// </summary>
        private static Expression MakeFileFolderFilter(
            [NotNull] IEnumerable<FileFilter> filters,
            [NotNull] IEnumerable<FileGroup> fileGroups,
            ParameterExpression itemParam,
            bool exclude)
        {
            // The OR chains are seeded with false, so a chain of filters A and B becomes (false ||
            // A) || B.
            Expression filterExp = Expression.Constant(false, typeof (bool));

            var fileExp = (from f in filters
                           where f.Exclude == exclude && f.Target.In(FilterTargetType.File, FilterTargetType.Any)
                           select MakeFilterExpression(f, itemParam, fileGroups)).ToArray();

            Expression fileFilters = null;
            if (fileExp.Any())
            {
                fileFilters = fileExp.Aggregate(filterExp, Expression.OrElse);
            }

            var dirExp = (from f in filters
                          where f.Exclude == exclude && f.Target.In(FilterTargetType.Directory, FilterTargetType.Any)
                          select MakeFilterExpression(f, itemParam, fileGroups)).ToArray();

            Expression dirFilters = null;
            if (dirExp.Any())
            {
                dirFilters = dirExp.Aggregate(filterExp, Expression.OrElse);
            }

            // The false seed is cleared so that null signals "no filters of this kind" to
            // MakeIncludeExcludeFilter.
            filterExp = null;
            if (fileFilters != null && dirFilters != null)
            {
                // With both chains present, files use the file chain and directories use the
                // directory chain. An item that is neither type matches nothing on this side.
                filterExp =
                    Expression.Condition(
                        Expression.TypeIs(itemParam, typeof (IFilterableFile)), fileFilters,
                        Expression.Condition(Expression.TypeIs(itemParam, typeof (IFilterableDirectory)), dirFilters,
                                             Expression.Constant(false,typeof(bool))));
            }
            else if (fileFilters != null)
            {
                // Only file filters exist here. A directory gets !exclude: true on the include
                // side, so it is not rejected, and false on the exclude side, so it is not
                // excluded. The directory branch below mirrors this.
                filterExp =
                    Expression.Condition(
                        Expression.TypeIs(itemParam, typeof (IFilterableFile)), fileFilters, Expression.Constant(!exclude, typeof(bool)));
            }
            else if (dirFilters != null)
            {
                filterExp =
                    Expression.Condition(
                        Expression.TypeIs(itemParam, typeof (IFilterableDirectory)), dirFilters, Expression.Constant(!exclude, typeof(bool)));
            }
            return filterExp;
        }

        public static Expression<Predicate<IFilterable>> MakeFilterExpression(FileFilter filter,IEnumerable<FileGroup> fileGroups)
        {
            return MakeFilterExpression(new []{filter}, fileGroups);
        }

        /// <summary>
        /// Translates one filter into a boolean expression over param and throws ArgumentException
        /// or UnKnownFilterTypeException on input it cannot translate. GetFilterErrors reports the
        /// same cases without throwing.
        /// </summary>
        private static Expression MakeFilterExpression(FileFilter filter, Expression param, IEnumerable<FileGroup> fileGroups)
        {
            PropertyInfo criteria;
            if (!_knownProperties.TryGetValue(filter.Criteria, out criteria) &&
                !filter.Criteria.Equals("Type", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Invalid criteria");

            MemberExpression property = null;
            if (criteria != null)
            {
                // A property declared on a type other than the parameter's type, for example one
                // from IFilterableFile, needs a cast of the parameter before it can be read.
                if (criteria.DeclaringType == param.Type)
                {
                    property = Expression.Property(param, criteria);
                }
                else
                {
                    property = Expression.Property(Expression.Convert(param, criteria.DeclaringType), criteria);
                }
            }
            Expression filterExp;

            if (filter.Criteria.Equals("Type", StringComparison.OrdinalIgnoreCase))
            {
                String[] extensions;
                if (filter.FreeTextOperand)
                {
                    // Free-text operands are semicolon-separated patterns, each normalised to a
                    // leading dot. For example, "*.txt;doc" becomes ".txt" and ".doc".
                    extensions = filter.Operand
                        .Split(';').Select(e => e.TrimStart('*')).Select(e => e.StartsWith(".") ? e : "." + e).ToArray();
                }
                else
                {
                    // Otherwise the operand names a FileGroup by Id, compared case-insensitively,
                    // and the group's extension list is used.
                    var group = fileGroups.FirstOrDefault(f => f.Id.Equals(filter.Operand, StringComparison.OrdinalIgnoreCase));
                    if(group == null)
                        throw new UnKnownFilterTypeException();
                    extensions = group.Extensions.ToArray();
                }

                // The extension array is embedded as a constant, so the compiled predicate keeps
                // the list as it was when the expression was built.
                var extFilter = Expression.Call(null, _matchAnyExtensionMethod, param,
                                                Expression.Constant(extensions, typeof (IEnumerable<string>)));

                if (filter.Operator.Equals("Equal", StringComparison.OrdinalIgnoreCase))
                {
                    filterExp = extFilter;
                }
                else if (filter.Operator.Equals("NotEqual", StringComparison.OrdinalIgnoreCase))
                {
                    filterExp = Expression.Not(extFilter);
                }
                else
                {
                    throw new ArgumentException("Operator for type filter must be Equal or NotEqual");
                }
            }
            else if (Enum.IsDefined(typeof (ExpressionType), filter.Operator))
            {
                // Operator names such as "Equal" or "GreaterThan" map straight to an
                // ExpressionType. The operand text is then turned into a constant of the
                // property's type so that MakeBinary gets matching operand types.
                var op = (ExpressionType)Enum.Parse(typeof(ExpressionType), filter.Operator);
                Expression operand;
                switch (criteria.Name)
                {
                    case "ModificationDate":
                        DateTime date;
                        if (!TryParseDateOperand(filter.Operand, out date))
                            throw new ArgumentException("Invalid date operand");
                        operand = Expression.Constant(date, typeof(DateTime));
                        break;
                    case "Size":
                        long size;
                        if (!TryParseSizeOperand(filter.Operand, out size))
                            throw new ArgumentException("Invalid size operand");
                        operand = Expression.Constant(size, typeof(long));
                        break;
                    case "IsSystem":
                    case "IsAccessDenied":
                    case "IsPathTooLong":
                    case "IsHidden":
                        bool value;
                        if (!bool.TryParse(filter.Operand, out value))
                            throw new ArgumentException("Invalid size operand");
                        operand = Expression.Constant(value, typeof(bool));
                        break;
                    // Any other criteria are compared as strings against the raw operand.
                    default:
                        operand = Expression.Constant(filter.Operand, typeof(string));
                        break;
                }

                var comparison = Expression.MakeBinary(op, property, operand);
                // The comparison only runs when the item implements the property's declaring type.
                // Other items get !Exclude, so such a filter neither keeps them out on the include
                // side nor removes them on the exclude side.
                var otherTypeResult = Expression.Constant(!filter.Exclude);
                filterExp = Expression.Condition(Expression.TypeIs(param, criteria.DeclaringType), comparison, otherTypeResult);
            }
            else
            {
                // Operators that are not ExpressionType names must be one of the StringOperators
                // methods. These are always called with CurrentCultureIgnoreCase.
                MethodInfo method;
                if (!_knownStringMethods.TryGetValue(filter.Operator, out method))
                    throw new ArgumentException("Invalid filter operator");
                filterExp = Expression.Call(null, method, property, Expression.Constant(filter.Operand), Expression.Constant(StringComparison.CurrentCultureIgnoreCase));
            }

            return filterExp;
        }

        /// <summary>
        /// Matches when the file name ends with any of the given extensions, ignoring case in the
        /// current culture. An empty list never matches.
        /// </summary>
        [UsedImplicitly]
        private static bool MatchAnyExtension(IFilterable item, IEnumerable<string> extensions)
        {
            return extensions.Any(ext => item.FileName.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Reads leading digits, skips whitespace, then takes one optional unit letter: K, M or G
        /// in powers of 1024, with no letter meaning bytes. For example, "10 kb" becomes "10 KB", n
        /// is 10 and the unit is K, so size is 10240; the trailing "B" is ignored.
        /// </summary>
        public static bool TryParseSizeOperand(string operand, out long size)
        {
            size = 0;
            operand = operand.ToUpper();
            var i = 0;
            while (i < operand.Length && Char.IsDigit(operand, i)) i++;
            long n;
            // Empty digit text fails here, so input without leading digits, including a sign or an
            // empty string, returns false.
            if (!long.TryParse(operand.Substring(0, i), out n))
                return false;
            var s = '\0';
            while (i < operand.Length && Char.IsWhiteSpace(operand, i)) i++;
            if (i < operand.Length)
            {
                s = operand[i];
            }
            int factor;
            // Any other letter after the number, such as "T", makes the operand invalid.
            switch (s)
            {
                case '\0':
                    factor = 1;
                    break;
                case 'K':
                    factor = 1024;
                    break;
                case 'M':
                    factor = 1024 * 1024;
                    break;
                case 'G':
                    factor = 1024 * 1024 * 1024;
                    break;
                default:
                    return false;
            }
            size = n*factor;
            return true;
        }

        /// <summary>
        /// Date operands are DateTime tick counts written as an integer, not formatted dates.
        /// </summary>
        public static bool TryParseDateOperand(string operand, out DateTime date)
        {
            date = default (DateTime);
            long ticks;
            if (!long.TryParse(operand, out ticks)) return false;
            date = new DateTime(ticks);
            return true;
        }

        /// <summary>
        /// Returns a key for each problem found, or an empty array for a valid filter. The keys are
        /// "Criteria", "TypeOperator", "Extension", "TypeFilter", "State", "DateOperand",
        /// "SizeOperand" and "Operator".
        /// </summary>
        public static string[] GetFilterErrors(
            [NotNull] FileFilter filter, [NotNull] IEnumerable<FileGroup> fileGroups)
        {
            var result = new List<string>();
            PropertyInfo property;
            // The criteria names MakeFilterExpression accepts: "State" is not one of them, as an
            // item on disk has no state.
            if (!_knownProperties.TryGetValue(filter.Criteria, out property) &&
                !filter.Criteria.Equals("Type", StringComparison.OrdinalIgnoreCase))
                result.Add("Criteria");
            // A null operator is reported under "TypeOperator" whatever the criteria, and no
            // further operator checks run.
            if (filter.Operator == null)
            {
                result.Add("TypeOperator");
            }
            else if (filter.Criteria.Equals("Type", StringComparison.OrdinalIgnoreCase))
            {
                if (filter.FreeTextOperand)
                {
                    // Uses the same normalisation as MakeFilterExpression. An empty piece becomes
                    // "." and is rejected, so "txt;" reports "Extension", as does any piece
                    // holding a character that is invalid in file names.
                    var extensions = filter.Operand
                        .Split(';').Select(e => e.TrimStart('*')).Select(e => e.StartsWith(".") ? e : "." + e).ToArray();
                    if (!extensions.Any() ||
                        extensions.Any(e => e.Equals(".") || e.Intersect(System.IO.Path.GetInvalidFileNameChars()).Any()))
                        result.Add("Extension");
                }
                else
                {
                    var group = fileGroups.FirstOrDefault(f => f.Id.Equals(filter.Operand, StringComparison.OrdinalIgnoreCase));
                    if (group == null)
                        result.Add("TypeFilter");

                }
                if (!filter.Operator.Equals("Equal", StringComparison.OrdinalIgnoreCase) &&
                    !filter.Operator.Equals("NotEqual", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add("TypeOperator");
                }
            }
            else if (filter.Criteria.Equals("State",StringComparison.InvariantCultureIgnoreCase))
            {
                // A State operand must be the integer value of a defined FileState member.
                int state;
                if (!int.TryParse(filter.Operand, out state))
                    result.Add("State");
                else if(!Enum.IsDefined(typeof(FileState),state))
                    result.Add("State");
            }
            else
            {
                // Only date and size operands are pre-parsed here. Other comparison criteria pass
                // without an operand check.
                if (Enum.IsDefined(typeof (ExpressionType), filter.Operator))
                {
                    switch (property == null ? null : property.Name)
                    {
                        case "ModificationDate":
                            DateTime date;
                            if (!TryParseDateOperand(filter.Operand, out date))
                                result.Add("DateOperand");
                            break;
                        case "Size":
                            long size;
                            if (!TryParseSizeOperand(filter.Operand, out size))
                                result.Add("SizeOperand");
                            break;
                    }
                }
                else if (!_knownStringMethods.ContainsKey(filter.Operator))
                {
                    result.Add("Operator");
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Parses each selection filter into a FileFilter, then compiles the same include/exclude
        /// logic as MakeFilterMatcher below.
        /// </summary>
        public static FilterMatcher MakeFilterMatcher([NotNull] IList<ISelectionFilter> selectionFilters, [NotNull] IList<FileGroup> fileGroups)
        {
            return
                MakeFilterMatcherExpression(selectionFilters, fileGroups)
                    .Compile();
        }

        public static FilterMatcher MakeFilterMatcher([NotNull] IList<FileFilter> fileFilters, [NotNull] IList<FileGroup> fileGroups)
        {
            return MakeFilterMatcherExpression(fileFilters, fileGroups).Compile();
        }

        /// <summary>
        /// Lazily yields one tuple per filter for every selection whose Filters is not null or
        /// empty, pairing the filter with that selection's ItemPath.
        /// </summary>
        public static IEnumerable<FilterItemTuple> GetFilteredPath(IList<ISelectionItem> selections)
        {
            var selectionsWithFilters =
                selections.Where(s => !s.Filters.IsNullOrEmpty());
            foreach (var s in selectionsWithFilters)
            {
                foreach (var filter in s.Filters)
                {
                    yield return new FilterItemTuple(s.ItemPath, filter);
                }
            }
        }

        private static Expression<FilterMatcher> MakeFilterMatcherExpression(
            IEnumerable<ISelectionFilter> selectionFilters,
            IList<FileGroup> fileGroups)
        {
            return MakeFilterMatcherExpression(selectionFilters.Select(FileFilter.Parse).ToList(), fileGroups);
        }

        private static Expression<FilterMatcher> MakeFilterMatcherExpression(
            IList<FileFilter> fileFilters,
            IList<FileGroup> fileGroups)
        {
            var param = Expression.Parameter(typeof(IFilterable), "item");

            // OrderBy is stable and false sorts before true, so filters on ModificationDate or
            // Size move after the others. The OR chains then short-circuit on cheaper checks
            // before reaching these criteria.
            var filter = MakeIncludeExcludeFilter(fileFilters.OrderBy(f => RequiresIO(f.Criteria)).ToList(), fileGroups, param);

            var exp = Expression.Lambda<FilterMatcher>(filter, param);

            return exp;
        }

        /// <summary>
        /// Restricts an expression to items of the filter's target type, giving false for other
        /// items. Any leaves the expression unchanged.
        /// </summary>
        private static Expression MakeConditionFilter(FileFilter f, ParameterExpression param, Expression expr)
        {
            if (f.Target == FilterTargetType.Directory)
            {
                expr = Expression.Condition(Expression.TypeIs(param, typeof(IFilterableDirectory)), expr,
                                                Expression.Constant(false, typeof(bool)));
            }
            else if (f.Target == FilterTargetType.File)
            {
                expr = Expression.Condition(Expression.TypeIs(param, typeof(IFilterableFile)), expr,
                                                Expression.Constant(false, typeof(bool)));
            }
            return expr;
        }

        /// <summary>
        /// Matches criteria names case-sensitively, so only the exact spellings "ModificationDate"
        /// and "Size" count here.
        /// </summary>
        private static bool RequiresIO(string criteria)
        {
            switch (criteria)
            {
                case "ModificationDate":
                case "Size":
                    return true;
                default:
                    return false;
            }
        }
    }
}
