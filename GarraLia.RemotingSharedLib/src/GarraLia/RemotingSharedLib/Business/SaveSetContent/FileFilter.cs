/*
 * Models one include or exclude rule for selecting files, converts it to and from a
 * space-separated text form, and compares rules by value. Parse reads either a "V"-prefixed form
 * carrying a target word or a legacy form that fixes the target to File, while ToString always
 * writes the V1 form. Equality and hashing use Exclude, Target, Criteria, Operator, Operand and
 * FreeTextOperand, ignoring ItemPath, FilterRule and FilterKey.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Represents a FileFilter select statement
    /// </summary>
    [Serializable()]
    public class FileFilter : IEquatable<FileFilter>
    {
        public bool Exclude { get; set; }
        public FilterTargetType Target { get; set; }
        public string Criteria { get; set; }
        public string Operator { get; set; }
        public string Operand { get; set; }
        public bool FreeTextOperand { get; set; }
        public string ItemPath { get; set; }
        public bool FilterRule { get; set; }
        public string FilterKey { get; set; }

        public override string ToString()
        {
            // A free-text operand is wrapped in single quotes so that Parse can restore
            // FreeTextOperand, e.g. an excluding File rule with Name, Contains and free-text tmp
            // gives "V1 Exclude File Name Contains 'tmp'".
            return String.Format(FreeTextOperand ? "V1 {0} {1} {2} {3} '{4}'" : "V1 {0} {1} {2} {3} {4}", Exclude ? "Exclude" : "Include", Target, Criteria, Operator, Operand);
        }

        // IEquatable implementation

        public static bool operator ==(FileFilter f1, FileFilter f2)
        {
            // The static object.Equals returns true for the same reference or two nulls, false if
            // only one is null, and otherwise calls the instance Equals.
            return Equals(f1, f2);
        }
        public static bool operator !=(FileFilter f1, FileFilter f2)
        {
            return !Equals(f1, f2);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as FileFilter);
        }
        public bool Equals(FileFilter other)
        {
            // This goes through operator ==, which ends in object.Equals(other, null) and returns
            // without calling back here.
            if (other == null) return false;
            return ((other.Exclude == Exclude) && (other.Target == Target) && (other.Criteria == Criteria) && (other.Operand == Operand) && (other.Operator == Operator) && (other.FreeTextOperand == FreeTextOperand));
        }
        public override int GetHashCode()
        {
            // Null strings are skipped rather than hashed, so a null field adds nothing to the
            // hash.
            int hash = 17;
            hash = hash * 23 + Exclude.GetHashCode();
            hash = hash * 23 + Target.GetHashCode();
            if (Criteria != null) hash = hash * 23 + Criteria.GetHashCode();
            if (Operator != null) hash = hash * 23 + Operator.GetHashCode();
            if (Operand != null) hash = hash * 23 + Operand.GetHashCode();
            hash = hash * 23 + FreeTextOperand.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Parses a "V1" style or legacy filter string into a FileFilter object
        /// </summary>
        /// <param name="sf">The selection filter holding the filter string and item path</param>
        public static FileFilter Parse(ISelectionFilter sf)
        {
            if (sf.Filter.StartsWith("V"))
            {
                // The limit of 6 keeps spaces inside the operand, e.g. "V1 Include File Name
                // Contains 'my file'" gives splitted[5] = "'my file'", Operand "my file" and
                // FreeTextOperand true.
                string[] splitted = sf.Filter.Split(new[] { ' ' }, 6);
                FileFilter f = new FileFilter { 
                    Exclude = splitted[1].Equals("exclude", StringComparison.OrdinalIgnoreCase),
                    Target = (FilterTargetType)Enum.Parse(typeof(FilterTargetType), splitted[2]),
                    Criteria = splitted[3],
                    Operator = splitted[4],
                    Operand = splitted[5].Trim('\''),
                    FreeTextOperand = splitted[5].StartsWith("'"),
                    ItemPath = sf.ItemPath
                };
                return f;
            }
            else
            {
                // The legacy form has no version or target word, e.g. "Exclude Name Contains tmp"
                // splits into four parts.
                string[] splitted = sf.Filter.Split(new[] { ' ' }, 4);
                FileFilter f = new FileFilter
                {
                    Exclude = splitted[0].Equals("exclude", StringComparison.OrdinalIgnoreCase),
                    Target = FilterTargetType.File,
                    Criteria = splitted[1],
                    Operator = splitted[2],
                    Operand = splitted[3].Trim('\''),
                    FreeTextOperand = splitted[3].StartsWith("'"),
                    ItemPath = sf.ItemPath
                };
                return f;
            }
        }
    }
}
