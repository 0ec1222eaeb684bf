using System;
using System.Data;
using Caldevan.Data.SqlClient.Connector;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Rest of PsqlParameterCollection (linked from 003): turning one parameter into the value
    /// the statement sends.
    /// </summary>
    public sealed partial class PsqlParameterCollection
    {
        /// <summary>
        /// Adds the parameter to ParameterValues as argument argumentId + 1, with its direction as
        /// the parameter type (1 input, 2 input/output, 4 output, 5 return value), its SQL type
        /// code and its value; DBNull goes as null. The other arguments are the batch positions
        /// BindBatch passes along; single executions do not use them.
        /// </summary>
        private void BindParamToArgument(int dataOffset, ServerConnection connection, int rowCount,
            bool fromFillParams, int columnOffset, int deleteOffset, int argumentId, PsqlParameter parameter)
        {
            short direction;
            switch (parameter.Direction)
            {
                case ParameterDirection.InputOutput:
                    direction = 2;
                    break;
                case ParameterDirection.Output:
                    direction = 4;
                    break;
                case ParameterDirection.ReturnValue:
                    direction = 5;
                    break;
                default:
                    direction = 1;
                    break;
            }

            // A parameter whose type was never set takes it from its value; text keeps the
            // default VARCHAR and a bool goes as BIT.
            PsqlDbType type = parameter.PsqlDbType;
            object data = parameter.Value;
            if (parameter.InferType && data != null && data != DBNull.Value && !(data is string))
            {
                type = (data is bool) ? PsqlDbType.Bit : TypeMapping.FromValue(data, 0).TypeCode;
            }

            ParameterInfo info = parameter.transferBuffer;
            info.DataType = SqlTypeOf(type);
            info.Length = parameter.Size;

            ParameterValue value = new ParameterValue(info, (short)(argumentId + 1), direction);
            value.Value = (data == DBNull.Value) ? null : data;
            value.Size = parameter.Size;
            this.ParameterValues.Add(value);
        }

        /// <summary>
        /// Binds the given parameters as arguments 1..n in list order (named binding: one per marker).
        /// </summary>
        internal void BindInOrder(ServerConnection connection, System.Collections.Generic.List<PsqlParameter> order)
        {
            this.ParameterValues.Clear();
            for (int i = 0; i < order.Count; i++)
                this.BindParamToArgument(0, connection, order.Count, false, 0, 0, i, order[i]);
        }

        /// <summary>
        /// The SQL type code sent for a provider type, the reverse of the codes PsqlParameter
        /// takes from a server description; a type not listed goes as VARCHAR (12).
        /// </summary>
        private static short SqlTypeOf(PsqlDbType type)
        {
            switch (type)
            {
                case PsqlDbType.Char: return 1;
                case PsqlDbType.NChar: return -8;
                case PsqlDbType.NVarChar: return -9;
                case PsqlDbType.NLongVarChar: return -10;
                case PsqlDbType.LongVarChar: return -1;
                case PsqlDbType.Binary: return -2;
                case PsqlDbType.LongVarBinary: return -4;
                case PsqlDbType.Bit: return -7;
                case PsqlDbType.TinyInt:
                case PsqlDbType.UTinyInt: return -6;
                case PsqlDbType.SmallInt:
                case PsqlDbType.USmallInt:
                case PsqlDbType.SmallIdentity: return 5;
                case PsqlDbType.Integer:
                case PsqlDbType.UInteger:
                case PsqlDbType.Identity: return 4;
                case PsqlDbType.BigInt:
                case PsqlDbType.UBigInt:
                case PsqlDbType.BigIdentity: return -5;
                case PsqlDbType.Real:
                case PsqlDbType.BFloat4: return 7;
                case PsqlDbType.Double:
                case PsqlDbType.Float:
                case PsqlDbType.BFloat8: return 8;
                case PsqlDbType.Decimal:
                case PsqlDbType.Money:
                case PsqlDbType.Currency: return 3;
                case PsqlDbType.Numeric:
                case PsqlDbType.NumericSA:
                case PsqlDbType.NumericSTS: return 2;
                case PsqlDbType.Date: return 9;
                case PsqlDbType.Time: return 10;
                case PsqlDbType.Timestamp:
                case PsqlDbType.DateTime:
                case PsqlDbType.Timestamp2:
                case PsqlDbType.AutoTimestamp: return 11;
                case PsqlDbType.Guid: return -11;
                default: return 12;
            }
        }
    }
}
