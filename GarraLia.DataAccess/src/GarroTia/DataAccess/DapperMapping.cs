/*
 * Describes how one table column maps to one object property for the SQL builders in
 * DapperRequests. It holds the column name, the property name used as the parameter or alias, the
 * primary-key and discriminator flags, an optional discriminator index and an optional cast type.
 */
using System;

namespace GarroTia.DataAccess
{
    internal class DapperMapping
    {
        public string ColumnName { get; private set; }

        public string Property { get; private set; }

        public bool IsPrimaryKey { get; private set; }

        public bool IsDiscriminator { get; private set; }

        /// <summary>
        /// Filled from the constructor's cast argument. ColumnSelect only accepts null (plain
        /// column) or typeof(int) (wrapped in CAST ... as INT).
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// When set, the column belongs only to rows whose discriminator equals this index, and
        /// HasColumn drops it from other statements.
        /// </summary>
        public int? DiscriminatorIndex { get; set; }

        public DapperMapping(string columnName, string property, bool isPrimaryKey = false, bool isDiscriminator = false, int? discriminatorIndex = null, Type cast = null)
        {
            ColumnName = columnName;
            Property = property;
            IsPrimaryKey = isPrimaryKey;
            IsDiscriminator = isDiscriminator;
            DiscriminatorIndex = discriminatorIndex;
            Type = cast;
        }
    }
}
