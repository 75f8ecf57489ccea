/*
 * Builds INSERT, UPDATE and SELECT statement text from a table name and an array of DapperMapping
 * entries. Values are never inlined; each statement refers to them as @Property parameters, apart
 * from a literal null for the primary key and the discriminator number on create. An optional
 * discriminator lets one mapping array serve several row variants, and HasColumn filters out the
 * columns that belong to other variants. The SQL returned by the create builder ends with SQLite's
 * last_insert_rowid().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarroTia.DataAccess
{
    internal class DapperRequests
    {
        /// <summary>
        /// A column with no DiscriminatorIndex is always kept. A column with an index is kept only
        /// when a discriminator is given and equals it. Index 2 with discriminator 2 is kept; with
        /// 1 or null it is dropped.
        /// </summary>
        private static bool HasColumn(DapperMapping column, int? discriminator)
        {
            if (column.DiscriminatorIndex != null)
            {
                return (int)column.DiscriminatorIndex == discriminator && discriminator != null;
            }
            return true;
        }

        protected static string BuildCreateRequest(string tableName, DapperMapping[] dapperMapping, int? discriminator = null)
        {
            StringBuilder requete = new StringBuilder();
            bool hasBeenAdded = false;
            requete.AppendFormat("INSERT INTO {0} (", tableName);

            foreach (var column in dapperMapping)
            {
                if (HasColumn(column, discriminator))
                {
                    if (hasBeenAdded)
                    {
                        requete.Append(",");
                    }

                    requete.AppendFormat("{0}", column.ColumnName);
                    hasBeenAdded = true;
                }
            }

            requete.Append(") VALUES (");
            hasBeenAdded = false;
            foreach (var column in dapperMapping)
            {
                if (HasColumn(column, discriminator))
                {
                    if (hasBeenAdded)
                    {
                        requete.Append(",");
                    }

                    // The key is written as literal null so that SQLite assigns the rowid, which
                    // the trailing select then returns.
                    if (column.IsPrimaryKey)
                    {
                        requete.Append("null");
                    }
                    else if (column.IsDiscriminator && discriminator != null)
                    {
                        requete.AppendFormat("{0}", (int)discriminator);
                    }
                    else
                    {
                        requete.AppendFormat("@{0}", column.Property);
                    }

                    hasBeenAdded = true;
                }
            }
            requete.Append("); SELECT last_insert_rowid();");

            return requete.ToString();
        }

        /// <summary>
        /// Unlike the create builder, this one keeps every column, including the primary key. The
        /// key is bound as a parameter like any other column, and no rowid is read back.
        /// </summary>
        protected static string BuildInsertRequest(string tableName, DapperMapping[] dapperMapping)
        {
            StringBuilder requete = new StringBuilder();
            bool hasBeenAdded = false;
            requete.AppendFormat("INSERT INTO {0} (", tableName);

            foreach (var column in dapperMapping)
            {
                if (hasBeenAdded)
                {
                    requete.Append(",");
                }

                requete.AppendFormat("{0}", column.ColumnName);
                hasBeenAdded = true;
            }

            requete.Append(") VALUES (");
            hasBeenAdded = false;
            foreach (var column in dapperMapping)
            {
                if (hasBeenAdded)
                {
                    requete.Append(",");
                }

                requete.AppendFormat("@{0}", column.Property);
                hasBeenAdded = true;
            }
            requete.Append(");");

            return requete.ToString();
        }

        protected static string BuildUpdateRequest(string tableName, DapperMapping[] dapperMapping, int? discriminator = null)
        {
            StringBuilder requete = new StringBuilder();
            bool hasBeenAdded = false;
            requete.AppendFormat("UPDATE {0} SET ", tableName);

            foreach (var columDefinition in dapperMapping)
            {
                if (!columDefinition.IsPrimaryKey && !columDefinition.IsDiscriminator && HasColumn(columDefinition, discriminator))
                {
                    if (hasBeenAdded)
                    {
                        requete.Append(",");
                    }

                    requete.AppendFormat("{0}=@{1}", columDefinition.ColumnName, columDefinition.Property);
                    hasBeenAdded = true;
                }
            }

            // Only the first mapping flagged as primary key is used in the WHERE clause.
            var primaryColumnKey = GetPrimaryKeyColumn(dapperMapping);
            if (primaryColumnKey != null)
            {
                requete.AppendFormat(" WHERE {0}=@{1}", primaryColumnKey.ColumnName, primaryColumnKey.Property);
            }
            
            return requete.ToString();
        }

        private static DapperMapping GetPrimaryKeyColumn(IEnumerable<DapperMapping> columnDefinition)
        {
            return columnDefinition.FirstOrDefault(c => c.IsPrimaryKey);
        }

        /// <summary>
        /// Each column is aliased to its property name, so result columns come back under property
        /// names. Example: item_id-&gt;Id and size-&gt;Size typed int give SELECT item_id AS
        /// Id,CAST(size as INT) AS Size FROM items, followed by the condition.
        /// </summary>
        protected static string BuildSelectRequest(string tableName, IEnumerable<DapperMapping> columnDefinition, string condition)
        {
            StringBuilder requete = new StringBuilder();
            bool hasBeenAdded = false;
            requete.Append("SELECT ");

            foreach (var column in columnDefinition)
            {
                if (hasBeenAdded)
                {
                    requete.Append(",");
                }

                requete.AppendFormat("{0} AS {1}", ColumnSelect(column), column.Property);
                hasBeenAdded = true;
            }
            // The condition text is appended verbatim after the table name, so it must carry its
            // own WHERE or ORDER BY keyword; an empty string selects all rows.
            requete.AppendFormat(" FROM {0} {1}", tableName, condition);

            return requete.ToString();
        }

        /// <summary>
        /// A null Type gives the bare column name and typeof(int) wraps the column in a cast. Any
        /// other type throws ArgumentException while the statement is being built.
        /// </summary>
        private static string ColumnSelect(DapperMapping column)
        {
            if (column.Type == null)
            {
                return column.ColumnName;
            }
            if (column.Type == typeof(int))
            {
                return string.Format("CAST({0} as INT)", column.ColumnName);
            }
            throw new ArgumentException();
        }
    }
}
