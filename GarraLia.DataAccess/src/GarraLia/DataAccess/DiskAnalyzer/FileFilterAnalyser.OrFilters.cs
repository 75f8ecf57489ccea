/*
 * Builds a dynamic filter whose Operator ORs the Operator results of two child filters.
 */
using System;
using System.Dynamic;
namespace GarraLia.DataAccess.DiskAnalyzer
{
    partial class FileFilterAnalyser
    {
        private dynamic OrFilters<T>(dynamic lhs, dynamic rhs)
        {
            dynamic filter = new ExpandoObject();
            filter.Lhs=lhs;
            filter.Rhs=rhs;
            // Lhs and Rhs are read at call time; a null Lhs defers wholly to Rhs, and Rhs is
            // skipped once Lhs returns true.
            filter.Operator=new Func<T, bool>((arg) => { return filter.Lhs == null ? (bool)filter.Rhs.Operator(arg) : (bool)(filter.Lhs.Operator(arg) || filter.Rhs.Operator(arg)); });
            return filter;
        }
    }
}
