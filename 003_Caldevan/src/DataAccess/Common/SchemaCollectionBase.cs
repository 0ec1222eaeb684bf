/*
 * Builds the DataTable for one schema collection. Configure stores the collection name,
 * restriction values, connection and context; GetSchema then runs Prepare, creates an empty table,
 * adds the columns for that collection, calls e and PostProcess, and returns the table. The column
 * layout is picked by comparing the collection name with CollectionNames members.
 * IncludeOptionalColumns decides whether the column opening certain runs of three is added, which
 * shifts the ordinals of every later column. Release closes any open reader and drops the
 * references the instance holds.
 */
namespace DataAccess.Common
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;

    internal abstract partial class SchemaCollectionBase : IDisposable
    {
        internal const string RevisionMarker = "$Revision$";
        protected string CollectionName;
        protected string[] RestrictionValues;
        protected DbConnection Connection;
        protected PooledConnection Context;
        /// <summary>
        /// Set by CreateCommandHolder and cleared by Release.
        /// </summary>
        protected CommandHolder[] Commands;
        /// <summary>
        /// Created by CreateTable and returned by GetSchema; each Add method assumes it is already
        /// set.
        /// </summary>
        protected DataTable Table;
        protected DbDataReader Reader;
        /// <summary>
        /// Read by the column methods during GetSchema, so set it before that call; true keeps
        /// every optional column.
        /// </summary>
        protected bool IncludeOptionalColumns = true;

        protected SchemaCollectionBase() { }

        /// <summary>
        /// Runs first in GetSchema, before CreateTable replaces Table, so any table assigned here
        /// is discarded.
        /// </summary>
        internal abstract void Prepare();

        /// <summary>
        /// Only stores the arguments, with no validation; a null connection fails later, for
        /// example when CreateCommandHolder calls CreateCommand on it.
        /// </summary>
        internal virtual void Configure(string collectionName, string[] restrictionValues, DbConnection connection, PooledConnection context)
        {
            CollectionName = collectionName;
            RestrictionValues = restrictionValues;
            Connection = connection;
            Context = context;
        }

        /// <summary>
        /// Order matters: the column methods need the table from CreateTable, and PostProcess runs
        /// last, after e, on the finished column set.
        /// </summary>
        internal virtual System.Data.DataTable GetSchema()
        {
            Prepare();
            CreateTable();
            AddCollectionColumns();
            e();
            PostProcess();
            return Table;
        }

        public void Dispose()
        {
            Release(true);
        }

        /// <summary>
        /// Reader is set to null after closing, so a second Dispose doesn't close it again. Table
        /// is dropped but not disposed, so a table already returned by GetSchema stays usable.
        /// Context, CollectionName and RestrictionValues keep their values.
        /// </summary>
        protected virtual void Release(bool disposing)
        {
            if (disposing)
            {
                if (Reader != null)
                {
                    Reader.Close();
                    Reader = null;
                }
                Commands = null;
                Connection = null;
                Table = null;
            }
        }

        /// <summary>
        /// The base keeps every row; an override returns false to drop one.
        /// </summary>
        protected virtual bool FilterRow(object[] values, CommandHolder command) { return true; }

        protected virtual void PostProcess() { }

        /// <summary>
        /// Replaces any table from an earlier call; the invariant locale fixes the culture the
        /// table uses for string comparison.
        /// </summary>
        protected virtual void CreateTable()
        {
            Table = new DataTable(CollectionName);
            Table.Locale = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Compares with ==, which is ordinal and case-sensitive, and stops at the first match; a
        /// name matching no member adds no columns and leaves the table empty.
        /// </summary>
        protected virtual void AddCollectionColumns()
        {
            if (CollectionName == CollectionNames.a) { AddNameColumns(); }
            else if (CollectionName == CollectionNames.b) { AddRestrictionColumns(); }
            else if (CollectionName == CollectionNames.c) { AddDataTypeColumns(); }
            else if (CollectionName == CollectionNames.d) { AddDataSourceColumns(); }
            else if (CollectionName == CollectionNames.e) { AddTableColumns(); }
            else if (CollectionName == CollectionNames.f) { AddViewColumns(); }
            else if (CollectionName == CollectionNames.h) { AddProcedureColumns(); }
            else if (CollectionName == CollectionNames.i) { AddIndexColumns(); }
            else if (CollectionName == CollectionNames.g) { AddColumnColumns(); }
            else if (CollectionName == CollectionNames.j) { AddForeignKeyColumns(); }
            else if (CollectionName == CollectionNames.k) { AddUserColumns(); }
            else if (CollectionName == CollectionNames.l) { AddTimestampedColumns(); }
            else if (CollectionName == CollectionNames.m) { AddParameterColumns(); }
            else if (CollectionName == CollectionNames.n) { AddRoleColumns(); }
            else if (CollectionName == CollectionNames.o) { AddDetailedColumns(); }
            else if (CollectionName == CollectionNames.p) { AddSynonymColumns(); }
            else if (CollectionName == CollectionNames.q) { AddSequenceColumns(); }
            else if (CollectionName == CollectionNames.r) { AddDomainColumns(); }
            else if (CollectionName == CollectionNames.s) { AddAuditColumns(); }
            else if (CollectionName == CollectionNames.t) { AddAssemblyColumns(); }
        }

        /// <summary>
        /// Two string columns with no optional one, so this layout doesn't depend on
        /// IncludeOptionalColumns.
        /// </summary>
        protected void AddNameColumns()
        {
            // Add throws DuplicateNameException when the table already has a column of that name,
            // so the ColumnNames members used in one method must hold distinct strings.
            Table.Columns.Add(ColumnNames.a, typeof(string));
            Table.Columns.Add(ColumnNames.b, typeof(string));
        }

        /// <summary>
        /// Four string columns, or three without the optional first one; the required columns then
        /// sit at ordinals 0 to 2 instead of 1 to 3.
        /// </summary>
        protected void AddRestrictionColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
            Table.Columns.Add(ColumnNames.f, typeof(string));
        }

        /// <summary>
        /// Eight columns, or seven without the optional one; the Boolean column is always last, at
        /// ordinal 7 or 6.
        /// </summary>
        protected void AddDataTypeColumns()
        {
            Table.Columns.Add(ColumnNames.g, typeof(string));
            Table.Columns.Add(ColumnNames.h, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            Table.Columns.Add(ColumnNames.j, typeof(string));
            Table.Columns.Add(ColumnNames.k, typeof(bool));
        }

        /// <summary>
        /// Twenty-three columns, or twenty without the three optional ones. Example: with the flag
        /// off, the int column l moves from ordinal 4 to 3 and cp from 22 to 19. Here p has type
        /// object, while the foreign-key and detailed layouts give p type string.
        /// </summary>
        protected void AddDataSourceColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            Table.Columns.Add(ColumnNames.l, typeof(int));
            Table.Columns.Add(ColumnNames.n, typeof(string));
            Table.Columns.Add(ColumnNames.o, typeof(bool));
            Table.Columns.Add(ColumnNames.p, typeof(object));
            Table.Columns.Add(ColumnNames.q, typeof(int));
            Table.Columns.Add(ColumnNames.r, typeof(int));
            Table.Columns.Add(ColumnNames.s, typeof(int));
            Table.Columns.Add(ColumnNames.t, typeof(int));
            Table.Columns.Add(ColumnNames.u, typeof(int));
            Table.Columns.Add(ColumnNames.v, typeof(int));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.w, typeof(string));
            Table.Columns.Add(ColumnNames.x, typeof(string));
            Table.Columns.Add(ColumnNames.y, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.z, typeof(string));
            Table.Columns.Add(ColumnNames.aa, typeof(string));
            Table.Columns.Add(ColumnNames.ab, typeof(string));
            Table.Columns.Add(ColumnNames.cn, typeof(int));
            Table.Columns.Add(ColumnNames.co, typeof(int));
            Table.Columns.Add(ColumnNames.cp, typeof(string));
        }

        /// <summary>
        /// Seven columns, or five without the optional ones; both runs of three open with an
        /// optional column, so with the flag off i moves from ordinal 3 to 2 and e from 6 to 4.
        /// </summary>
        protected void AddTableColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
        }

        /// <summary>
        /// The table layout without i: six columns, or four with the flag off.
        /// </summary>
        protected void AddViewColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
        }

        /// <summary>
        /// Fourteen columns, or twelve without the optional ones; bp is the only int column, at
        /// ordinal 8 or 6.
        /// </summary>
        protected void AddProcedureColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bh, typeof(string));
            Table.Columns.Add(ColumnNames.bi, typeof(string));
            Table.Columns.Add(ColumnNames.bj, typeof(string));
            Table.Columns.Add(ColumnNames.bk, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bl, typeof(string));
            Table.Columns.Add(ColumnNames.bm, typeof(string));
            Table.Columns.Add(ColumnNames.bn, typeof(string));
            Table.Columns.Add(ColumnNames.bo, typeof(string));
            Table.Columns.Add(ColumnNames.bp, typeof(int));
            Table.Columns.Add(ColumnNames.an, typeof(string));
            Table.Columns.Add(ColumnNames.ao, typeof(string));
            Table.Columns.Add(ColumnNames.bq, typeof(string));
            Table.Columns.Add(ColumnNames.br, typeof(string));
            Table.Columns.Add(ColumnNames.bs, typeof(string));
        }

        /// <summary>
        /// Twenty-three columns, or twenty-one without the optional ones; b7 is the only long
        /// column. With the flag off, every column from bu onward shifts two places, so ca moves
        /// from 22 to 20.
        /// </summary>
        protected void AddIndexColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bt, typeof(string));
            Table.Columns.Add(ColumnNames.bu, typeof(string));
            Table.Columns.Add(ColumnNames.bv, typeof(string));
            Table.Columns.Add(ColumnNames.bw, typeof(bool));
            Table.Columns.Add(ColumnNames.bx, typeof(bool));
            Table.Columns.Add(ColumnNames.by, typeof(bool));
            Table.Columns.Add(ColumnNames.bz, typeof(string));
            Table.Columns.Add(ColumnNames.b0, typeof(int));
            Table.Columns.Add(ColumnNames.b1, typeof(int));
            Table.Columns.Add(ColumnNames.b2, typeof(string));
            Table.Columns.Add(ColumnNames.b3, typeof(bool));
            Table.Columns.Add(ColumnNames.b4, typeof(bool));
            Table.Columns.Add(ColumnNames.b5, typeof(string));
            Table.Columns.Add(ColumnNames.l, typeof(int));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            Table.Columns.Add(ColumnNames.b6, typeof(string));
            Table.Columns.Add(ColumnNames.b7, typeof(long));
            Table.Columns.Add(ColumnNames.b8, typeof(int));
            Table.Columns.Add(ColumnNames.b9, typeof(string));
            Table.Columns.Add(ColumnNames.ca, typeof(bool));
        }

        /// <summary>
        /// Eight columns, or six without the optional ones; the c, d, e run comes before bd, be,
        /// bf, the reverse of the table layout, and the int column l ends it at ordinal 7 or 5.
        /// </summary>
        protected void AddColumnColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            Table.Columns.Add(ColumnNames.l, typeof(int));
        }

        /// <summary>
        /// Twenty-one columns, or eighteen without the optional ones. The z run precedes the w run,
        /// the reverse of the data-source layout, so the two layouts give these columns different
        /// ordinals; this layout also uses axs where the detailed layout uses ax.
        /// </summary>
        protected void AddForeignKeyColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.ac, typeof(string));
            Table.Columns.Add(ColumnNames.ad, typeof(string));
            Table.Columns.Add(ColumnNames.ae, typeof(string));
            Table.Columns.Add(ColumnNames.l, typeof(int));
            Table.Columns.Add(ColumnNames.af, typeof(string));
            Table.Columns.Add(ColumnNames.ag, typeof(bool));
            Table.Columns.Add(ColumnNames.axs, typeof(bool));
            Table.Columns.Add(ColumnNames.ai, typeof(string));
            Table.Columns.Add(ColumnNames.p, typeof(string));
            Table.Columns.Add(ColumnNames.q, typeof(int));
            Table.Columns.Add(ColumnNames.r, typeof(int));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.z, typeof(string));
            Table.Columns.Add(ColumnNames.aa, typeof(string));
            Table.Columns.Add(ColumnNames.ab, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.w, typeof(string));
            Table.Columns.Add(ColumnNames.x, typeof(string));
            Table.Columns.Add(ColumnNames.y, typeof(string));
            Table.Columns.Add(ColumnNames.s, typeof(int));
            Table.Columns.Add(ColumnNames.t, typeof(int));
            Table.Columns.Add(ColumnNames.u, typeof(int));
            Table.Columns.Add(ColumnNames.v, typeof(int));
        }

        /// <summary>
        /// Six columns, or five without the optional one; bp is the int column at ordinal 4 or 3.
        /// </summary>
        protected void AddUserColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.i, typeof(string));
            Table.Columns.Add(ColumnNames.bp, typeof(int));
            Table.Columns.Add(ColumnNames.bq, typeof(string));
        }

        /// <summary>
        /// Eight columns, or seven without the optional one; like the audit and assembly layouts,
        /// it ends with b followed by the DateTime columns cj and ck.
        /// </summary>
        protected void AddTimestampedColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.cb, typeof(string));
            Table.Columns.Add(ColumnNames.cc, typeof(string));
            Table.Columns.Add(ColumnNames.cd, typeof(string));
            Table.Columns.Add(ColumnNames.cf, typeof(string));
            Table.Columns.Add(ColumnNames.cg, typeof(string));
            Table.Columns.Add(ColumnNames.b, typeof(string));
            Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
            Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
        }

        /// <summary>
        /// Nineteen columns, or eighteen without the optional one; it has q to u as int but not v,
        /// unlike the data-source layout, and as there p has type object.
        /// </summary>
        protected void AddParameterColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.cb, typeof(string));
            Table.Columns.Add(ColumnNames.cc, typeof(string));
            Table.Columns.Add(ColumnNames.cd, typeof(string));
            Table.Columns.Add(ColumnNames.ai, typeof(string));
            Table.Columns.Add(ColumnNames.l, typeof(int));
            Table.Columns.Add(ColumnNames.ce, typeof(string));
            Table.Columns.Add(ColumnNames.ch, typeof(bool));
            Table.Columns.Add(ColumnNames.ci, typeof(string));
            Table.Columns.Add(ColumnNames.o, typeof(bool));
            Table.Columns.Add(ColumnNames.p, typeof(object));
            Table.Columns.Add(ColumnNames.q, typeof(int));
            Table.Columns.Add(ColumnNames.r, typeof(int));
            Table.Columns.Add(ColumnNames.s, typeof(int));
            Table.Columns.Add(ColumnNames.t, typeof(int));
            Table.Columns.Add(ColumnNames.u, typeof(int));
            Table.Columns.Add(ColumnNames.b, typeof(string));
            Table.Columns.Add(ColumnNames.cn, typeof(int));
            Table.Columns.Add(ColumnNames.co, typeof(int));
            Table.Columns.Add(ColumnNames.cp, typeof(string));
        }

        /// <summary>
        /// Nine string columns, or seven without the two optional ones, which open the c and aj
        /// runs.
        /// </summary>
        protected void AddRoleColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.aj, typeof(string));
            Table.Columns.Add(ColumnNames.ak, typeof(string));
            Table.Columns.Add(ColumnNames.al, typeof(string));
            Table.Columns.Add(ColumnNames.am, typeof(string));
            Table.Columns.Add(ColumnNames.an, typeof(string));
            Table.Columns.Add(ColumnNames.ao, typeof(string));
        }

        /// <summary>
        /// Thirty-one columns, the most of any layout, or twenty-seven without the four optional
        /// ones; with the flag off the last column, a3, moves from ordinal 30 to 26.
        /// </summary>
        protected void AddDetailedColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.ac, typeof(string));
            Table.Columns.Add(ColumnNames.ad, typeof(string));
            Table.Columns.Add(ColumnNames.ae, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.ap, typeof(string));
            Table.Columns.Add(ColumnNames.aq, typeof(string));
            Table.Columns.Add(ColumnNames.ar, typeof(string));
            Table.Columns.Add(ColumnNames.@as, typeof(string));
            Table.Columns.Add(ColumnNames.p, typeof(string));
            Table.Columns.Add(ColumnNames.q, typeof(int));
            Table.Columns.Add(ColumnNames.r, typeof(int));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.z, typeof(string));
            Table.Columns.Add(ColumnNames.aa, typeof(string));
            Table.Columns.Add(ColumnNames.ab, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.w, typeof(string));
            Table.Columns.Add(ColumnNames.x, typeof(string));
            Table.Columns.Add(ColumnNames.y, typeof(string));
            Table.Columns.Add(ColumnNames.s, typeof(int));
            Table.Columns.Add(ColumnNames.t, typeof(int));
            Table.Columns.Add(ColumnNames.u, typeof(int));
            Table.Columns.Add(ColumnNames.v, typeof(int));
            Table.Columns.Add(ColumnNames.at, typeof(string));
            Table.Columns.Add(ColumnNames.au, typeof(string));
            Table.Columns.Add(ColumnNames.av, typeof(bool));
            Table.Columns.Add(ColumnNames.aw, typeof(string));
            Table.Columns.Add(ColumnNames.ax, typeof(bool));
            Table.Columns.Add(ColumnNames.ay, typeof(bool));
            Table.Columns.Add(ColumnNames.az, typeof(int));
            Table.Columns.Add(ColumnNames.a0, typeof(bool));
            Table.Columns.Add(ColumnNames.a1, typeof(bool));
            Table.Columns.Add(ColumnNames.a2, typeof(DateTime));
            Table.Columns.Add(ColumnNames.a3, typeof(DateTime));
        }

        /// <summary>
        /// Six string columns, or four without the optional ones; a is optional here but required
        /// in the name layout.
        /// </summary>
        protected void AddSynonymColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.a, typeof(string));
            Table.Columns.Add(ColumnNames.cl, typeof(string));
            Table.Columns.Add(ColumnNames.cm, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.a4, typeof(string));
            Table.Columns.Add(ColumnNames.a5, typeof(string));
            Table.Columns.Add(ColumnNames.a6, typeof(string));
        }

        /// <summary>
        /// Nine columns, or seven without the optional ones; the two Booleans come last, at
        /// ordinals 7 and 8, or 5 and 6.
        /// </summary>
        protected void AddSequenceColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.c, typeof(string));
            Table.Columns.Add(ColumnNames.d, typeof(string));
            Table.Columns.Add(ColumnNames.e, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.a7, typeof(string));
            Table.Columns.Add(ColumnNames.a8, typeof(bool));
            Table.Columns.Add(ColumnNames.a9, typeof(bool));
        }

        /// <summary>
        /// The data-type layout without i: seven columns, or six with the flag off, ending with the
        /// Boolean k.
        /// </summary>
        protected void AddDomainColumns()
        {
            Table.Columns.Add(ColumnNames.g, typeof(string));
            Table.Columns.Add(ColumnNames.h, typeof(string));
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.j, typeof(string));
            Table.Columns.Add(ColumnNames.k, typeof(bool));
        }

        /// <summary>
        /// Seven columns, or six without the optional one; bg follows the bd, be, bf run.
        /// </summary>
        protected void AddAuditColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.bg, typeof(string));
            Table.Columns.Add(ColumnNames.b, typeof(string));
            Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
            Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
        }

        /// <summary>
        /// Nine columns, or eight without the optional one; the Booleans bb and bc sit at ordinals
        /// 4 and 5, or 3 and 4.
        /// </summary>
        protected void AddAssemblyColumns()
        {
            if (IncludeOptionalColumns) Table.Columns.Add(ColumnNames.bd, typeof(string));
            Table.Columns.Add(ColumnNames.be, typeof(string));
            Table.Columns.Add(ColumnNames.bf, typeof(string));
            Table.Columns.Add(ColumnNames.ba, typeof(string));
            Table.Columns.Add(ColumnNames.bb, typeof(bool));
            Table.Columns.Add(ColumnNames.bc, typeof(bool));
            Table.Columns.Add(ColumnNames.b, typeof(string));
            Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
            Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
        }

        /// <summary>
        /// Replaces Commands with a new one-element array, so holders from an earlier call are no
        /// longer referenced here. Connection must be set, since CreateCommand is called on it, and
        /// the new command goes into the holder's _Deleted field.
        /// </summary>
        protected CommandHolder CreateCommandHolder()
        {
            Commands = new CommandHolder[1];
            CommandHolder holder = new CommandHolder();
            Commands[0] = holder;
            holder._Deleted = Connection.CreateCommand();
            return holder;
        }

        /// <summary>
        /// Returns null when no values were configured, when index is past the end, or when that
        /// slot holds null, so all three read as an absent restriction; a negative index still
        /// throws IndexOutOfRangeException from the array access.
        /// </summary>
        protected string GetRestrictionValue(int index)
        {
            if (RestrictionValues == null || !(index < RestrictionValues.Length)) { return null; }
            return RestrictionValues[index];
        }
    }
}
