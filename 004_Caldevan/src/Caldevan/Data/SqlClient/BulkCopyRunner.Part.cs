using System;
using System.Collections.Generic;
using System.Text;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of BulkCopyRunner: pairing source and destination columns, the insert text, its
    /// parameters and the copy of one batch.
    /// </summary>
    partial class BulkCopyRunner
    {
        /// <summary>
        /// Rows sent between two notifications when no batch size is set.
        /// </summary>
        private const int DefaultChunk = 100;

        /// <summary> Source ordinal of each copied column, in the order of the insert's columns. </summary>
        private int[] sourceOrdinals;

        /// <summary> Destination column of each copied column. </summary>
        private List<ColumnInfo> targets;

        /// <summary>
        /// Pairs the columns: with no column mappings, source column i goes to destination column
        /// i for as many columns as both sides have; otherwise each mapping names its source and
        /// destination by ordinal or by name. One parameter is made a copied column.
        /// </summary>
        private void PairColumns(ValueReader reader)
        {
            List<int> sources = new List<int>();
            targets = new List<ColumnInfo>();
            PsqlBulkCopyColumnMappingCollection mappings = bulkCopy.ColumnMappings;
            if (mappings.Count == 0)
            {
                int count = Math.Min(reader.FieldCount, rows.Count);
                for (int i = 0; i < count; i++)
                {
                    sources.Add(i);
                    targets.Add(rows[i]);
                }
            }
            else
            {
                foreach (PsqlBulkCopyColumnMapping mapping in mappings)
                {
                    int source = (mapping.SourceOrdinal != -1) ? mapping.SourceOrdinal : reader.GetOrdinal(mapping.SourceColumn);
                    ColumnInfo target = null;
                    if (mapping.DestinationOrdinal != -1)
                    {
                        if (mapping.DestinationOrdinal < rows.Count)
                            target = rows[mapping.DestinationOrdinal];
                    }
                    else
                    {
                        foreach (ColumnInfo column in rows)
                        {
                            if (string.Compare(column.ColumnName, mapping.DestinationColumn, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                target = column;
                                break;
                            }
                        }
                    }
                    if (target == null)
                        throw CommonHelper.BulkCopyUndefinedColumnMapping();
                    sources.Add(source);
                    targets.Add(target);
                }
            }
            sourceOrdinals = sources.ToArray();

            Parameters.Clear();
            foreach (ColumnInfo target in targets)
            {
                PsqlParameter parameter = new PsqlParameter();
                parameter.ParameterName = target.ColumnName;
                Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// INSERT INTO table ("column", ...) VALUES (?, ...) over the paired destination columns;
        /// the table name is used as given.
        /// </summary>
        private void BuildInsertText()
        {
            StringBuilder text = new StringBuilder("INSERT INTO ");
            text.Append(bulkCopy.DestinationTableName).Append(" (");
            for (int i = 0; i < targets.Count; i++)
            {
                if (i > 0)
                    text.Append(", ");
                text.Append('"').Append(targets[i].ColumnName.Replace("\"", "\"\"")).Append('"');
            }
            text.Append(") VALUES (");
            for (int i = 0; i < targets.Count; i++)
            {
                text.Append((i > 0) ? ", ?" : "?");
            }
            text.Append(')');
            insertText = text.ToString();
        }

        /// <summary>
        /// Gives the insert command a copy of each column parameter.
        /// </summary>
        private void CopyParameters()
        {
            foreach (PsqlParameter parameter in Parameters)
            {
                command.Parameters.Add((PsqlParameter)((ICloneable)parameter).Clone());
            }
        }

        /// <summary>
        /// Copies one batch: batchSize rows, or every remaining row when batchSize is 0. Rows are
        /// read into columnData and inserted in chunks that end at each multiple of NotifyAfter,
        /// where the rows-copied event is raised; a handler asking to abort stops the copy.
        /// Returns true while the source may hold more rows.
        /// </summary>
        private bool CopyBatch(ValueReader reader, int batchSize)
        {
            int columnCount = sourceOrdinals.Length;
            int chunk = (batchSize > 0) ? batchSize : DefaultChunk;
            columnData = new object[columnCount][];
            for (int col = 0; col < columnCount; col++)
            {
                columnData[col] = new object[chunk];
            }

            int batchRows = 0;
            while (true)
            {
                int count = 0;
                bool more = true;
                while (count < chunk && (batchSize <= 0 || batchRows + count < batchSize))
                {
                    if (!reader.Advance())
                    {
                        more = false;
                        break;
                    }
                    for (int col = 0; col < columnCount; col++)
                    {
                        int source = sourceOrdinals[col];
                        columnData[col][count] = reader.IsDBNull(source) ? null : reader.GetValue(source);
                    }
                    count++;
                    if (notifyAfter > 0 && (batchCount + count) % notifyAfter == 0)
                        break;
                }

                CopyRows(count, columnData);
                batchCount += count;
                batchRows += count;

                if (count > 0 && notifyAfter > 0 && batchCount % notifyAfter == 0 && bulkCopy.NotifyRowsCopied(batchCount))
                    throw CommonHelper.BulkCopyAborted();
                if (!more)
                    return false;
                if (batchSize > 0 && batchRows >= batchSize)
                    return true;
            }
        }
    }
}
