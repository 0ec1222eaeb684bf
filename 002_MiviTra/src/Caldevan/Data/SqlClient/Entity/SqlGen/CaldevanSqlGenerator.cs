/*
 * Turns Entity Framework command tree expressions into SQL text for one database dialect by
 * overriding hooks of RenderContext, which drives the visit. It supplies lookup tables that map
 * canonical function names to writer methods and aggregate names to SQL names. It also provides
 * store type names, literal rendering for constants, and custom output for binary operators,
 * IsEmpty, UNION ALL and parameter references. Each writer builds a CompositeNode from literal SQL
 * fragments plus the results of calling Accept(sqlVisitor) on its arguments, so nested arguments
 * are rendered by the same rules. The only per-command state is a stack of CASE flags;
 * InitializeCommand creates it, and it must run before any CASE expression is visited.
 */
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Globalization;
using MiviTra.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen {
    internal sealed class CaldevanSqlGenerator : RenderContext {
        /// <summary>
        /// Holds one true entry for each CASE expression whose visit is in progress. It is null
        /// until InitializeCommand creates it, so visiting a CASE expression before that call would
        /// throw NullReferenceException.
        /// </summary>
        private System.Collections.Generic.Stack<bool> _useCaseExpression;

        internal CaldevanSqlGenerator(PsqlProviderManifest psqlPtoviderManifest) : base(psqlPtoviderManifest) { }

        /// <summary>
        /// The sql builders for edm method expression evaluation.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, FunctionTranslator> GetFunctionTranslators() {
            // Keys are compared ordinally, so lookup is case-sensitive: "AddDays" matches but
            // "adddays" does not. Dictionary.Add throws ArgumentException on a duplicate key, so
            // each name may appear only once in this table. The 16 is only an initial capacity,
            // and the table grows past it.
            var v = new System.Collections.Generic.Dictionary<string, FunctionTranslator>(16, System.StringComparer.Ordinal);
            // add built-in SQL functions
            v.Add("IndexOf", WriteIndexOfFunction);
            v.Add("Substring", WriteSubstringFunction);
            v.Add("Length", WriteLengthFunction);
            v.Add("NewGuid", WriteNewGuidFunction);
            // The Round writer handles only the one- and two-argument forms and yields an empty
            // node for any other count.
            v.Add("Round", WriteRoundFunction);
            v.Add("ToLower", WriteToLowerFunction);
            v.Add("ToUpper", WriteToUpperFunction);
            v.Add("Ceiling", WriteCeilingFunction);
            v.Add("Trim", WriteTrimFunction);
            // These seven names share one writer, which uses the lower-cased function name itself
            // as the DATEPART unit, so every key here must also be a valid unit word.
            v.Add("Year", WriteDatePartFunction);
            v.Add("Month", WriteDatePartFunction);
            v.Add("Day", WriteDatePartFunction);
            v.Add("Hour", WriteDatePartFunction);
            v.Add("Minute", WriteDatePartFunction);
            v.Add("Second", WriteDatePartFunction);
            v.Add("Millisecond", WriteDatePartFunction);

            // These three names share a writer that switches on the upper-cased name. A key added
            // here also needs a matching case there, or the writer returns an empty node.
            v.Add("CurrentDateTime", WriteCurrentDateTimeFunction);
            v.Add("CurrentUtcDateTime", WriteCurrentDateTimeFunction);
            v.Add("CurrentDateTimeOffset", WriteCurrentDateTimeFunction);
            v.Add("GetTotalOffsetMinutes", WriteGetTotalOffsetMinutesFunction);
            v.Add("Concat", WriteConcatFunction);

            // WriteBitWiseFunction picks the operator from the upper-cased name, so these four
            // keys must match its case labels.
            v.Add("BitwiseAnd", WriteBitWiseFunction);
            v.Add("BitwiseNot", WriteBitWiseFunction);
            v.Add("BitwiseOr", WriteBitWiseFunction);
            v.Add("BitwiseXor", WriteBitWiseFunction);

            v.Add("Replace", WriteReplaceFunction);

            // date add functions
            v.Add("AddDays", WriteDateTimeAddFunction);
            v.Add("AddYears", WriteDateTimeAddFunction);
            v.Add("AddMonths", WriteDateTimeAddFunction);
            v.Add("AddHours", WriteDateTimeAddFunction);
            v.Add("AddMinutes", WriteDateTimeAddFunction);
            v.Add("AddSeconds", WriteDateTimeAddFunction);
            v.Add("AddMilliseconds", WriteDateTimeAddFunction);
            v.Add("AddMicroseconds", WriteDateTimeAddFunction);
            v.Add("AddNanoseconds", WriteDateTimeAddFunction);

            // The diff writer measures the three finest units in milliseconds and then scales the
            // result up.
            v.Add("DiffYears", WriteDateTimeDiffFunction);
            v.Add("DiffMonths", WriteDateTimeDiffFunction);
            v.Add("DiffDays", WriteDateTimeDiffFunction);
            v.Add("DiffHours", WriteDateTimeDiffFunction);
            v.Add("DiffMinutes", WriteDateTimeDiffFunction);
            v.Add("DiffSeconds", WriteDateTimeDiffFunction);
            v.Add("DiffMilliseconds", WriteDateTimeDiffFunction);
            v.Add("DiffMicroseconds", WriteDateTimeDiffFunction);
            v.Add("DiffNanoseconds", WriteDateTimeDiffFunction);

            // The create writers take their parts positionally from the argument list, so the
            // argument order of each canonical function must match what those writers expect.
            v.Add("TruncateTime", WriteTruncateFunction);
            v.Add("CreateTime", WriteCreateTimeFunction);
            v.Add("CreateDateTime", WriteCreateDateTimeFunction);
            v.Add("CreateDateTimeOffset", WriteCreateDateTimeOffsetFunction);

            return v;
        }

        /// <summary>
        /// Maps canonical aggregate names to SQL aggregate names, so that BigCount, for example, is
        /// written as COUNT. Lookup is ordinal and case-sensitive, and only these five names are
        /// listed.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> GetAggregateNames() { 
            var _aggregateFunctionDefaultHandling = new System.Collections.Generic.Dictionary<string, string>(16, System.StringComparer.Ordinal);

            #region Built-in aggregates

            _aggregateFunctionDefaultHandling.Add("StDev", "STDEV");
            _aggregateFunctionDefaultHandling.Add("StDevP", "STDEVP");
            _aggregateFunctionDefaultHandling.Add("Var", "VAR");
            _aggregateFunctionDefaultHandling.Add("VarP", "VARP");
            _aggregateFunctionDefaultHandling.Add("BigCount", "COUNT");
            return _aggregateFunctionDefaultHandling;
            #endregion
        }

        private bool InCaseExpression {
            get {
                // Yields true only while at least one CASE visit is in progress and the innermost
                // entry is true. The Count check makes an empty stack yield false instead of
                // letting Peek throw InvalidOperationException.
                return _useCaseExpression.Count != 0 && _useCaseExpression.Peek();
            }
        }

        protected override string InitializeCommand(System.Data.Common.CommandTrees.DbQueryCommandTree v, out System.Collections.Generic.Dictionary<string, System.Data.Metadata.Edm.TypeUsage> w) {
            // A fresh stack for each command tree keeps entries left by an earlier translation
            // from carrying over. It is created before the base call, so it already exists for any
            // visiting done inside that call.
            _useCaseExpression = new System.Collections.Generic.Stack<bool>();
            return base.InitializeCommand(v, out w);
        } 

        internal override string GetStoreTypeName(ProviderManifest v, System.Data.Metadata.Edm.TypeUsage w, bool x) {
            // The store type comes from the manifest, and the switch casts its EdmType to
            // PrimitiveType, so a non-primitive store type throws InvalidCastException. Kinds with
            // no case below, such as Byte, keep the store type's own name.
            var y = v.GetStoreType(w);
            var z = y.EdmType.Name;
            var aa = 0;
            byte ab = 0;
            byte ac = 0;
            switch (((System.Data.Metadata.Edm.PrimitiveType)y.EdmType).PrimitiveTypeKind) {
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Binary:
                    if (!SqlTypeHelper.IsFacetConstant(y, "MaxLength")) { 
                        // When MaxLength is not reported constant, the name becomes plain "binary"
                        // with no length. Otherwise the store name is kept unchanged.
                        z = "binary";
                    } 
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.String: {
                        // The length is appended only when SqlTypeHelper.IsFacetConstant reports false for
                        // MaxLength. For example, a length of 50 gives name(50).
                        if (!SqlTypeHelper.IsFacetConstant(y, "MaxLength")) {
                            SqlTypeHelper.TryGetMaxLength(y, out aa);
                            // Formatting with the invariant culture keeps the digits plain
                            // whatever the thread culture is.
                            z += "(" + aa.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
                        }
                        break;
                    }
                // The date, time, boolean, guid and numeric kinds below get fixed names that do
                // not depend on the store type's name. DateTimeOffset becomes "timestamp", so the
                // type name carries no offset.
                case System.Data.Metadata.Edm.PrimitiveTypeKind.DateTime:
                    z = "datetime";
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Time:
                    z = "time";
                    break; 
                case System.Data.Metadata.Edm.PrimitiveTypeKind.DateTimeOffset:
                    z = "timestamp";
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Decimal:
                    // The precision and scale are appended only when SqlTypeHelper.IsFacetConstant reports false
                    // for Precision, giving name(p,s).
                    if (!SqlTypeHelper.IsFacetConstant(y, "Precision")) {
                        SqlTypeHelper.TryGetPrecision(y, out ab);
                        SqlTypeHelper.TryGetScale(y, out ac);
                        // For example, a precision of 18 and a scale of 2 give name(18,2).
                        z = z + "(" + ab + "," + ac + ")";
                    }
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Boolean:
                    z = "bit"; 
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Guid:
                    z = "UNIQUEIDENTIFIER";
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Single:
                    z = "float";
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Double:
                    z = "double";
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int16:
                    z = "SmallInt"; 
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int32:
                    z = "Integer"; 
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int64:
                    z = "BigInt";
                    break; 
            }
            return z;
        }

        protected override string QuoteString(string v, bool w) {
            // Single quotes are doubled to escape them, so O'Brien becomes 'O''Brien'. Both
            // branches of the conditional add an empty string, so w does not change the output. v
            // must not be null, because calling Replace on null throws NullReferenceException.
            return "'" + ((w) ? "" : "") + v.Replace("'", "''") + "'";
        }

        protected override EntityBase CreateWriter() {
            // Each call hands the base class a new GeneratedEntity as its writer object.
            return new GeneratedEntity();
        }

        private static EntityOptions WriteCreateDateTimeOffsetFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Emits DATETIMEOFFSETFROMPARTS with arguments 0 to 4 passed through and argument 5
            // cast to INTEGER, so the seconds are a whole number. Fractions are fixed at 0, both
            // offset parts are derived from argument 6 as a count of minutes, and precision is 3.
            var returnSql = new CompositeNode();

            returnSql.Append("DATETIMEOFFSETFROMPARTS(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append(function.Arguments[2].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append(function.Arguments[3].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append(function.Arguments[4].Accept(sqlVisitor));
            returnSql.Append(",");
                returnSql.Append("CAST(");
            returnSql.Append(function.Arguments[5].Accept(sqlVisitor));
            returnSql.Append(" AS INTEGER)");
            returnSql.Append(",");
                returnSql.Append("0");
                returnSql.Append(",");
                // The hour offset is argument 6 divided by 60 and truncated to zero decimals, and
                // the minute offset is the remainder MOD 60. For example, 330 gives 5 hours and 30
                // minutes. Argument 6 is visited twice, so its SQL appears twice in the output.
                returnSql.Append("TRUNCATE(");
                returnSql.Append("((");
            returnSql.Append(function.Arguments[6].Accept(sqlVisitor));//offset
            returnSql.Append(")/ 60)");
                returnSql.Append(",0)");
                returnSql.Append(",");
                returnSql.Append("MOD(");
            returnSql.Append(function.Arguments[6].Accept(sqlVisitor));//offset
            returnSql.Append(", 60)");
                returnSql.Append(",");
                returnSql.Append("3");
            returnSql.Append(")");

           
            return returnSql;
        }
        private static EntityOptions WriteCreateDateTimeFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Builds DATETIMEFROMPARTS from arguments 0 to 5 with the fraction fixed at 0, then
            // wraps it in CONVERT(..., SQL_TIMESTAMP). Casting argument 5 to INTEGER makes the
            // seconds part a whole number.
            var returnSql = new CompositeNode();

                returnSql.Append("CONVERT(");
                returnSql.Append("DATETIMEFROMPARTS(");
                    returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append(function.Arguments[2].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append(function.Arguments[3].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append(function.Arguments[4].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append("CAST(");
                    returnSql.Append(function.Arguments[5].Accept(sqlVisitor));
                    returnSql.Append(" AS INTEGER)");
                     returnSql.Append(",");
                    returnSql.Append("0");
                    returnSql.Append(")");
                    returnSql.Append(",");
                    returnSql.Append("SQL_TIMESTAMP");
                returnSql.Append(")");
            
            return returnSql;
        }
        private static EntityOptions WriteCreateTimeFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Follows the same pattern for a time: TIMEFROMPARTS(hour, minute, CAST(seconds AS
            // INTEGER), 0, 0) is converted to SQL_TIME. The two zeros fill the fraction and
            // precision positions.
            var returnSql = new CompositeNode();

                returnSql.Append("CONVERT(");
                returnSql.Append("TIMEFROMPARTS(");
                    returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(",");
                    returnSql.Append("CAST(");
                    returnSql.Append(function.Arguments[2].Accept(sqlVisitor));
                    returnSql.Append(" AS INTEGER)");
                    returnSql.Append(",");
                    returnSql.Append("0");
                    returnSql.Append(",");
                    returnSql.Append("0");
                    returnSql.Append(")");
                    returnSql.Append(",");
                    returnSql.Append("SQL_TIME");
                returnSql.Append(")");
            
           
            return returnSql;
        }
        private static EntityOptions WriteTruncateFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Only converts argument 0 to SQL_DATE; no other argument is read.
            var returnSql = new CompositeNode();

        returnSql.Append("CONVERT(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append("SQL_DATE");
            returnSql.Append(")");

            return returnSql;
        }
        private static EntityOptions WriteReplaceFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // The outer cast gives the result type VARCHAR(8000) whatever the input type was.
            // Arguments 1 and 2, the search and replacement strings, are passed through uncast.
            var returnSql = new CompositeNode();

            returnSql.Append("CAST(");
            returnSql.Append("REPLACE(");
            returnSql.Append("CAST(");
                //the first source argument must be converted into a string
                //source string args may be stored in a datetime as well
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(" AS VARCHAR(8000))");
                returnSql.Append(",");
                returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                returnSql.Append(",");
                returnSql.Append(function.Arguments[2].Accept(sqlVisitor));
                returnSql.Append(")");
            returnSql.Append(" AS VARCHAR(8000))");
            
            return returnSql;
        }
        private static EntityOptions WriteDateTimeAddFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Produces DATEADD(unit, amount, CAST(argument 0 AS TIMESTAMP)). Argument 0 is the
            // date and argument 1 is the amount, so DATEADD receives them in the reverse order.
            var returnSql = new CompositeNode();

            returnSql.Append("DATEADD(");
            switch (function.Function.Name.ToUpperInvariant())
            {
                case "ADDYEARS":
                returnSql.Append("year");
                    break;
                case "ADDMONTHS":
                returnSql.Append("month");
                    break;
                case "ADDDAYS":
                returnSql.Append("day");
                    break;
                case "ADDHOURS":
                returnSql.Append("hour");
                    break;
                case "ADDMINUTES":
                returnSql.Append("minute");
                    break;
                case "ADDSECONDS":
                returnSql.Append("second");
                    break;
                // Micro- and nanoseconds share the millisecond unit, and the next switch divides
                // their amount to match it.
                case "ADDMILLISECONDS":
                case "ADDMICROSECONDS":
                case "ADDNANOSECONDS":
                returnSql.Append("millisecond");
                    break;
                 
            }
            returnSql.Append(",");


            switch (function.Function.Name.ToUpperInvariant())
            {
                // For example, AddMicroseconds(d, 5000) renders DATEADD(millisecond,(5000
                // /1000),CAST(d AS TIMESTAMP)), which adds 5 milliseconds. Nanoseconds are divided
                // by 1000000 instead.
                case "ADDNANOSECONDS":
                    returnSql.Append("(");
                    returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append("/1000000)");
                    break;                        
                case "ADDMICROSECONDS":
                    returnSql.Append("(");
                    returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(" /1000)");
                    break;                        
                default:
                    returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    break;
            }

            returnSql.Append(",");
            returnSql.Append("CAST(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(" AS TIMESTAMP)");
            returnSql.Append(")");
           
            return returnSql;
        }
        private static EntityOptions WriteDateTimeDiffFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Produces DATEDIFF(unit, CAST(argument 0 AS TIMESTAMP), CAST(argument 1 AS
            // TIMESTAMP)). Both operands are cast, so string or date inputs are compared as
            // timestamps.
            var returnSql = new CompositeNode();

            returnSql.Append("DATEDIFF(");
            switch (function.Function.Name.ToUpperInvariant())
            {
                case "DIFFYEARS":
                returnSql.Append("year");
                    break;
                case "DIFFMONTHS":
                returnSql.Append("month");
                    break;
                case "DIFFDAYS":
                returnSql.Append("day");
                    break;
                case "DIFFHOURS":
                returnSql.Append("hour");
                    break;
                case "DIFFMINUTES":
                returnSql.Append("minute");
                    break;
                case "DIFFSECONDS":
                returnSql.Append("second");
                    break;
                case "DIFFMILLISECONDS":
                case "DIFFMICROSECONDS":
                case "DIFFNANOSECONDS":
                returnSql.Append("millisecond");
                    break;
                 
            }
            returnSql.Append(",");
            returnSql.Append("CAST(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(" AS TIMESTAMP)");
            returnSql.Append(",");
            returnSql.Append("CAST(");
            returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
            returnSql.Append(" AS TIMESTAMP)");
            returnSql.Append(")");

            // The factor is appended after DATEDIFF's closing parenthesis, so it multiplies the
            // whole result. A 3 millisecond difference for DiffMicroseconds becomes
            // DATEDIFF(millisecond,...)*1000, which is 3000. Precision therefore stays at whole
            // milliseconds.
            switch (function.Function.Name.ToUpperInvariant())
            {
                case "DIFFMICROSECONDS":
                    returnSql.Append("*1000");
                    break;
                case "DIFFNANOSECONDS":
                    returnSql.Append("*1000000");
                    break;
                  
            }
            
            
            return returnSql;
        }
         

        /// <summary>
        /// Renders (a&amp;b), (a|b) and (a^b) from arguments 0 and 1, and BitwiseNot as (~a) from
        /// argument 0 only. The parentheses keep each operator bound to its operands when the
        /// result sits inside a larger expression.
        /// </summary>
        private static EntityOptions WriteBitWiseFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var extentSqlVisitor = (CaldevanSqlGenerator)sqlVisitor;
            var returnSql = new CompositeNode();

            switch(function.Function.Name.ToUpperInvariant())
            {
                case "BITWISEAND":
                    returnSql.Append("(");
                        returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                        returnSql.Append("&");
                        returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(")");
                break;
                case "BITWISEOR":
                    returnSql.Append("(");
                        returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                        returnSql.Append("|");
                        returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(")");
                break;
                case "BITWISEXOR":
                    returnSql.Append("(");
                        returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                        returnSql.Append("^");
                        returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
                    returnSql.Append(")");
                break;
                case "BITWISENOT":
                    returnSql.Append("(~");
                        returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                    returnSql.Append(")");
                break;
            }
       
            return returnSql;
        }

        private static EntityOptions WriteDatePartFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var extentSqlVisitor = (CaldevanSqlGenerator)sqlVisitor;
            var returnSql = new CompositeNode();

            // Month(d), for example, renders DATEPART(month,CAST(d AS TIMESTAMP)). The unit word
            // comes straight from the function name, lower-cased with the invariant culture.
            returnSql.Append("DATEPART(");
                returnSql.Append(function.Function.Name.ToLowerInvariant());
                returnSql.Append(",");
                returnSql.Append("CAST(");
                returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
                returnSql.Append(" AS TIMESTAMP)");
            returnSql.Append(")");
           
            return returnSql;
        }
        private static EntityOptions WriteGetTotalOffsetMinutesFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var returnSql = new CompositeNode();
            // Wraps DATEPART(TZoffset, x) in an extra pair of parentheses. Unlike the other date
            // part writer, this one passes x without a cast.
            returnSql.Append("(DATEPART(TZoffset, ");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append("))");
           
            return returnSql;
        }

        private static EntityOptions WriteCurrentDateTimeFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var returnSql = new CompositeNode();

            // A name outside the three cases leaves the node empty.
            switch (function.Function.Name.ToUpperInvariant())
            {
                case "CURRENTDATETIME":
                returnSql.Append("NOW()");
                    break;
                case "CURRENTUTCDATETIME":
                returnSql.Append("CURRENT_TIMESTAMP()");
                    break;
                case "CURRENTDATETIMEOFFSET":
                returnSql.Append("SYSDATETIMEOFFSET()");
                    break;
            }
            
            return returnSql;
        }

        private static EntityOptions WriteIndexOfFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var result = new CompositeNode();

            // Writes argument 0 and then argument 1 in the order given, with no reordering.
            result.Append("POSITION(");
            result.Append(function.Arguments[0].Accept(sqlVisitor));
            result.Append(", ");
            result.Append(function.Arguments[1].Accept(sqlVisitor));
            result.Append(")");

            return result;
        }
        private static EntityOptions WriteSubstringFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            // Delegates to the visitor's RenderFunction with the SQL name SUBSTRING. NewGuid,
            // ToLower, ToUpper and Ceiling below follow the same pattern, each with its own name.
            return sqlVisitor.RenderFunction(function, "SUBSTRING");
        }

        private static EntityOptions WriteConcatFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var returnSql = new CompositeNode();
          
            // Only the first two arguments are rendered, and the CONCAT call is wrapped in an
            // outer pair of parentheses.
            returnSql.Append("(CONCAT(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(",");
            returnSql.Append(function.Arguments[1].Accept(sqlVisitor));
            returnSql.Append("))");
            
            return returnSql;
        }

        private static EntityOptions WriteLengthFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var returnSql = new CompositeNode();

            returnSql.Append("LENGTH(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append(")");
           
            return returnSql;
        }
        private static EntityOptions WriteNewGuidFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            return sqlVisitor.RenderFunction(function, "NEWID");
        }




        private static EntityOptions WriteToLowerFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            return sqlVisitor.RenderFunction(function, "LOWER");
        }

        private static EntityOptions WriteToUpperFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            return sqlVisitor.RenderFunction(function, "UPPER");
        }
        private static EntityOptions WriteCeilingFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            return sqlVisitor.RenderFunction(function, "CEILING");
        }
        private static EntityOptions WriteTrimFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var returnSql = new CompositeNode();
           
            // Trims both ends by nesting RTRIM inside LTRIM.
            returnSql.Append("LTRIM(RTRIM(");
            returnSql.Append(function.Arguments[0].Accept(sqlVisitor));
            returnSql.Append("))");
            
            return returnSql;
        }

        private static EntityOptions WriteRoundFunction(RenderContext sqlVisitor, System.Data.Common.CommandTrees.DbFunctionExpression function) {
            var result = new CompositeNode();

            // With no arguments or more than two, the empty node is returned and no SQL is written
            // for the call.
            if (function.Arguments.Count > 2 || function.Arguments.Count == 0)
                return result;

            result.Append("ROUND(");
            result.Append(function.Arguments[0].Accept(sqlVisitor));
            result.Append(",");
            
            // A single argument defaults to zero decimal places, so Round(x) renders ROUND(x,0)
            // while Round(x, d) renders ROUND(x,d).
            if (function.Arguments.Count == 1)
                result.Append("0");
            else if (function.Arguments.Count == 2)
                result.Append(function.Arguments[1].Accept(sqlVisitor));

            result.Append(")");
            
            return result;
        }

        public override EntityOptions Visit(System.Data.Common.CommandTrees.DbParameterReferenceExpression e) {

            var result = new CompositeNode();


            // A parameter named p is written as !!p!!, with two exclamation marks on each side of
            // the raw parameter name.
            result.Append("!!");
            result.Append(e.ParameterName);
            result.Append("!!");
            return result;


        }
        //only required because of a bug that fails when using a case expression as a parameter
        public override EntityOptions Visit(System.Data.Common.CommandTrees.DbCaseExpression e) {
            // Marks that a CASE expression is being rendered, for the duration of base.Visit, so
            // that InCaseExpression reads true inside it. The pop runs after the base visit returns, so an
            // outer CASE sees its own entry again once a nested one finishes.
            _useCaseExpression.Push(true);
            // If base.Visit throws, the Pop is skipped, and the entry stays on the stack until the
            // next InitializeCommand replaces the stack.
            var result = base.Visit(e);
            _useCaseExpression.Pop();
            return result;
        }

        protected override EntityOptions VisitConstant(System.Data.Common.CommandTrees.DbConstantExpression v, bool w) {
            // Renders a literal according to the constant's primitive kind. The w supplied by
            // callers such as TranslateBinary is negated and passed as AppendValue's first
            // argument for Byte, Double, Int16, Int64 and Single.
            CompositeNode result = new CompositeNode();
            System.Data.Metadata.Edm.PrimitiveTypeKind dq;

            // A constant whose result type is not a primitive kind is rejected before the switch.
            if (!SqlTypeHelper.TryGetPrimitiveTypeKind(v.ResultType, out dq))
                throw Errors.UnsupportedConstantKind();
                
            switch (dq) {
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int32:
                    // There is no typed literal syntax for Int32
                    result.Append(v.Value.ToString());
                    break;
                    
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Binary: {
                    result.Append(" CAST('");
                    // The bytes are written as a quoted hex string cast to BINARY of the array
                    // length, so a 4-byte value gives CAST('...' AS BINARY(4)).
                    result.Append(RenderContext.ToHex((System.Byte[]) v.Value));
                    result.Append("' AS BINARY(");
                    result.Append(((System.Byte[]) v.Value).Length.ToString());
                    result.Append("))");
                    break;
                }
                
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Boolean:
                    // There is no typed literal syntax for Boolean
                    result.Append((bool)v.Value ? "1" : "0");
                    break;

                case System.Data.Metadata.Edm.PrimitiveTypeKind.Byte:
                    AppendValue(!w, v.Value.ToString(), "utinyint", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.DateTime:
                    result.Append("CONVERT(");
                    // The format includes milliseconds, so they are kept in the literal.
                    result.Append(QuoteString(((System.DateTime)v.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), false));
                    result.Append(", SQL_TIMESTAMP)");
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Time: {
                    result.Append("CONVERT(");
                    System.TimeSpan ts;
                    if (v.Value is System.TimeSpan) {
                        ts = (System.TimeSpan)v.Value;
                        // The parts are not zero-padded, and days and fractions are left out, so 1
                        // hour 5 minutes 3 seconds becomes '1:5:3'.
                        result.Append(QuoteString(string.Format("{0}:{1}:{2}", ts.Hours, ts.Minutes, ts.Seconds), false));
                    }
                    else {
                        // A DateTime value keeps only its time of day, in 24-hour form.
                        result.Append(QuoteString(((System.DateTime)v.Value).ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), false));
                    }
                    result.Append(", SQL_TIME)");
                    break;
                }
                case System.Data.Metadata.Edm.PrimitiveTypeKind.DateTimeOffset:
                    result.Append("CONVERT(");
                    // The format string holds no offset, so only the clock time with milliseconds
                    // is written.
                    result.Append(QuoteString(((System.DateTimeOffset)v.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), false));
                    result.Append(", SQL_TIMESTAMP)");
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Decimal: {
                    // For example, 12345 gives "12345", which has no '.' and a trimmed length of
                    // 5, below 20, so the first flag is true. -1.5 contains '.', so the flag is
                    // false. Length is the larger of the string length and 18, giving
                    // decimal(18,0) for both values.
                    var stringValue = ((decimal)v.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var isNegative = stringValue.IndexOf('.') == -1
                                            ? stringValue.TrimStart('-').Length < 20
                                            : false;
                    var length = System.Math.Max((byte)stringValue.Length, (byte)18);
                    var strLiteral = "decimal(" + length.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",0)";
                    AppendValue(isNegative, stringValue, strLiteral, result);
                    break;
                }
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Double:
                    AppendValue(
                        !w, ((double)v.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture), "double", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Guid:
                    // The GUID's string form is quoted first, and the flag passed here is always
                    // true.
                    AppendValue(true, QuoteString(v.Value.ToString(), false), "uniqueidentifier", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int16:
                    AppendValue(!w, v.Value.ToString(), "smallint", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Int64:
                    AppendValue(!w, v.Value.ToString(), "bigint", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.Single:
                    AppendValue(
                        !w, ((float)v.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture), "real", result);
                    break;
                case System.Data.Metadata.Edm.PrimitiveTypeKind.String: {
                    // IsUnicode overwrites w through its out argument. Its return value goes to
                    // QuoteString, whose output is the same either way.
                    var unicode = SqlTypeHelper.IsUnicode(v.ResultType, out w);

                    result.Append(
                        // When string literals are used as arguments to functions (or any non-operator?)
                        // they don't appear to require the N prefix.
                        // An example where it's significant is 'CASE WHEN (MyStringField = 'Foo') THEN ... ELSE ...'
                         QuoteString(v.Value as string, unicode));
                    break;
                }
                default:
                    // Primitive kinds with no case above throw the same error as a non-primitive
                    // type.
                    throw Errors.UnsupportedConstantKind();
            }

            return result;
        }

        public override EntityOptions Visit(System.Data.Common.CommandTrees.DbNullExpression e) {
            var result = new CompositeNode();
            // NULL is written as a bare keyword with no type cast.
            result.Append("NULL");
            return result; 
        }

        protected override CompositeNode TranslateBinary(string operatorValue, System.Data.Common.CommandTrees.DbExpression left, System.Data.Common.CommandTrees.DbExpression right) {
            //Below code makes sure that integer can be added to Date directly. 
            var result = new CompositeNode();

            // A constant operand is rendered through VisitConstant with addCastExpression as w. So
            // whether both operand types are the same EdmType object, compared by reference,
            // decides the flag used in literal rendering.
            var leftIsConst = left.ExpressionKind == System.Data.Common.CommandTrees.DbExpressionKind.Constant;
            var rightIsConst = right.ExpressionKind == System.Data.Common.CommandTrees.DbExpressionKind.Constant;
            var addCastExpression = left.ResultType.EdmType == right.ResultType.EdmType;
            var sqlFunctionIsDateTime = false;
            // When the left operand's type name is "datetime" in any case, every non-constant
            // operand on either side is wrapped in CAST(... AS TIMESTAMP). A datetime column c
            // with constant 1 on the right renders CAST(c AS TIMESTAMP), then operatorValue, then
            // 1. The right operand's type is never checked.
            if (left.ResultType.EdmType.Name.ToLowerInvariant().Equals("datetime"))
                sqlFunctionIsDateTime = true;
            if (leftIsConst) {
                result.Append(VisitConstant((System.Data.Common.CommandTrees.DbConstantExpression) left, addCastExpression));
            } 
            
            else {
                if (sqlFunctionIsDateTime) {
                     result.Append("CAST(");
                }
                AppendOperand(left, result);
                if (sqlFunctionIsDateTime) {
                     result.Append(" AS TIMESTAMP)");
                }
            }
            
            result.Append(operatorValue);
            
            if (rightIsConst) {
                result.Append(VisitConstant((System.Data.Common.CommandTrees.DbConstantExpression) right, addCastExpression));
            } 
            
            else if (right.ExpressionKind == System.Data.Common.CommandTrees.DbExpressionKind.Property) {
                if (sqlFunctionIsDateTime) {
                     result.Append("CAST(");
                }
                AppendOperand(right, result);
                if (sqlFunctionIsDateTime) {
                     result.Append(" AS TIMESTAMP)");
                }
            }
            
            else {
                if (sqlFunctionIsDateTime) {
                     result.Append("CAST(");
                }
                AppendOperand(right, result);
                if (sqlFunctionIsDateTime) {
                     result.Append(" AS TIMESTAMP)");
                }
            }
            return result;
        }

        protected override CompositeNode TranslateIsEmpty(System.Data.Common.CommandTrees.DbIsEmptyExpression v, bool w) {
            var result = new CompositeNode();

            // When w is false the output is " NOT EXISTS (...)", and when w is true it is " EXISTS
            // (...)". The argument is rendered as a full statement, and a line break comes before
            // the closing parenthesis.
            if (!w) { result.Append(" NOT"); }
            {
                result.Append(" EXISTS (");
                result.Append(VisitAsStatement(v.Argument));
                result.AppendLine();
                result.Append(")");
            } 
            return result;
        }

        public override EntityOptions Visit(System.Data.Common.CommandTrees.DbUnionAllExpression e) {
            // VisitSetOperation renders the left and right inputs joined by UNION ALL, which keeps
            // duplicate rows.
            return VisitSetOperation(e.Left, e.Right, "UNION ALL");
        }

        protected override string GetEntitySetName(System.Data.Metadata.Edm.EntitySetBase v) {
            var result = base.GetEntitySetName(v);
            // The set name passes through SqlTypeHelper.MaxBrackets with a limit of 20.
            var baseyo = SqlTypeHelper.MaxBrackets(result, 20);
           
            return baseyo;
        }

        internal override string GetColumnName(System.Data.Metadata.Edm.EdmMember v) {
            // MaxBrackets with limit 20 is applied to the raw member name, and QuoteIdentifier is
            // applied to its result. GetEntitySetName instead applies the limit to the name the
            // base class returns.
            return QuoteIdentifier(SqlTypeHelper.MaxBrackets(v.Name, 20));
        }
    }
}
