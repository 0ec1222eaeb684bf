/*
 * Builds a DataTable whose columns follow a fixed schema chosen by table name, and leaves fetching
 * and filling rows to derived classes. Callers pass the table name, argument strings, connection
 * and options to Initialize, then call Build, which runs FetchRows, CreateTable, BuildColumns,
 * PopulateRows and FinishTable in that order and returns the Table field. BuildColumns matches
 * TableName against the TableNames constants and calls one Add*Columns method, which appends typed
 * columns to Table. The IncludeExtended flag decides whether some optional columns are added.
 * Dispose closes any open Reader and drops the builder's references to its commands, connection
 * and table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Core.Common
{
	internal abstract partial class TableBuilder : IDisposable
	{
		internal const string Revision = "$Revision$";

		/// <summary>
		/// Serves as the DataTable's name and as the key BuildColumns uses to pick a column schema.
		/// </summary>
		protected string TableName;
		/// <summary>
		/// Read by index through GetArgument, which turns a null array or an out-of-range index
		/// into null.
		/// </summary>
		protected string[] Arguments;

		/// <summary>
		/// The connection that we fetch metadata with.
		/// </summary>
		protected System.Data.Common.DbConnection Connection;
		protected PooledConnection Options;
		/// <summary>
		/// A collection of <see cref="T:Core.Common.RowCommand" /> commands.
		/// </summary>
		protected RowCommand[] Commands;
		/// <summary>
		/// The data table that is built.
		/// </summary>
		protected DataTable Table;
		/// <summary>
		/// A data reader.
		/// </summary>
		protected System.Data.Common.DbDataReader Reader;
		/// <summary>
		/// Defaults to true. When false, every guarded column is skipped, which lowers the column
		/// count and moves later columns to lower positions: AddCodeColumns gives 4 columns when it
		/// is true and 3 when it is false, and column d moves from index 1 to index 0.
		/// </summary>
		protected bool IncludeExtended = true;

		/// <summary>
		/// First step of Build. It runs before CreateTable, so Table does not yet hold the table
		/// this Build call returns.
		/// </summary>
		internal abstract void FetchRows();

		/// <summary>
		/// Only stores its arguments and checks none of them. It must run before Build, because
		/// CreateTable and BuildColumns read TableName and CreateCommandRow uses Connection.
		/// Overrides should call this base version so these fields get set.
		/// </summary>
		internal virtual void Initialize(string tableName, string[] arguments, System.Data.Common.DbConnection connection, PooledConnection options)
		{
			this.TableName = tableName;
			this.Arguments = arguments;
			this.Connection = connection;
			this.Options = options;
		}

		/// <summary>
		/// The order matters: CreateTable must come before BuildColumns, which adds to Table, and
		/// the columns must exist before PopulateRows fills rows against them. FinishTable runs
		/// last as a hook. The caller receives the same object held in the Table field, and it
		/// stays usable after Dispose clears that field.
		/// </summary>
		internal virtual DataTable Build()
		{
			this.FetchRows();
			this.CreateTable();
			this.BuildColumns();
			this.PopulateRows();
			this.FinishTable();
			return this.Table;
		}

		/// <summary>
		/// Disposes with disposing = true. This class declares no finalizer.
		/// </summary>
		public void Dispose()
		{
			this.ReleaseResources(true);
		}

		/// <summary>
		/// Closes the reader before releasing it, and nulls each field so that a second call finds
		/// nothing left to close. Connection is only dereferenced, not closed, so it stays owned by
		/// whoever passed it to Initialize. Setting Table to null removes only the builder's
		/// reference to it.
		/// </summary>
		protected virtual void ReleaseResources(bool disposing)
		{
			if (disposing)
			{
				if (this.Reader != null)
				{
					this.Reader.Close();
					this.Reader = null;
				}
				this.Commands = null;
				this.Connection = null;
				this.Table = null;
			}
		}

		/// <summary>
		/// The base version accepts every row regardless of its values or command. Overrides can
		/// return false for rows that should not be accepted.
		/// </summary>
		protected virtual bool AcceptRow(object[] values, RowCommand command)
		{
			return true;
		}

		/// <summary>
		/// Empty hook that runs as the last step of Build, after all rows are in place.
		/// </summary>
		protected virtual void FinishTable()
		{
		}

		/// <summary>
		/// Each call replaces Table with a new, empty table. An invariant locale makes the table's
		/// culture-sensitive operations, such as string comparison, sorting and Select filter
		/// expressions, independent of the current thread's culture.
		/// </summary>
		protected virtual void CreateTable()
		{
			this.Table = new DataTable(this.TableName);
			this.Table.Locale = CultureInfo.InvariantCulture;
		}

		/// <summary>
		/// Tests run in sequence using string ==, which is ordinal and case-sensitive, and the
		/// first match returns. If two constants held the same text, the earlier test would win. A
		/// name that matches no constant leaves the table with zero columns.
		/// </summary>
		protected virtual void BuildColumns()
		{
			if (this.TableName == TableNames.a)
			{
				this.AddNameColumns();
				return;
			}
			if (this.TableName == TableNames.b)
			{
				this.AddCodeColumns();
				return;
			}
			if (this.TableName == TableNames.c)
			{
				this.AddDetailColumns();
				return;
			}
			if (this.TableName == TableNames.d)
			{
				this.AddInvoiceColumns();
				return;
			}
			if (this.TableName == TableNames.e)
			{
				this.AddShortColumns();
				return;
			}
			if (this.TableName == TableNames.f)
			{
				this.AddListColumns();
				return;
			}
			if (this.TableName == TableNames.h)
			{
				this.AddAddressColumns();
				return;
			}
			if (this.TableName == TableNames.i)
			{
				this.AddPaymentColumns();
				return;
			}
			if (this.TableName == TableNames.g)
			{
				this.AddMemberColumns();
				return;
			}
			if (this.TableName == TableNames.j)
			{
				this.AddOrderColumns();
				return;
			}
			if (this.TableName == TableNames.k)
			{
				this.AddStockColumns();
				return;
			}
			if (this.TableName == TableNames.l)
			{
				this.AddDateRangeColumns();
				return;
			}
			if (this.TableName == TableNames.m)
			{
				this.AddAccountColumns();
				return;
			}
			if (this.TableName == TableNames.n)
			{
				this.AddContactColumns();
				return;
			}
			if (this.TableName == TableNames.o)
			{
				this.AddExtendedColumns();
				return;
			}
			if (this.TableName == TableNames.p)
			{
				this.AddBriefColumns();
				return;
			}
			if (this.TableName == TableNames.q)
			{
				this.AddProductColumns();
				return;
			}
			if (this.TableName == TableNames.r)
			{
				this.AddStatusColumns();
				return;
			}
			if (this.TableName == TableNames.s)
			{
				this.AddScheduleColumns();
				return;
			}
			// As the final test, this branch needs no return.
			if (this.TableName == TableNames.t)
			{
				this.AddHistoryColumns();
			}
		}

		/// <summary>
		/// Adds two string columns that IncludeExtended never affects.
		/// </summary>
		protected void AddNameColumns()
		{
			this.Table.Columns.Add(ColumnNames.a, typeof(string));
			this.Table.Columns.Add(ColumnNames.b, typeof(string));
		}

		/// <summary>
		/// Adds three or four string columns. Member and Product begin with the same c, d, e
		/// sequence.
		/// </summary>
		protected void AddCodeColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
			this.Table.Columns.Add(ColumnNames.f, typeof(string));
		}

		/// <summary>
		/// Yields 8 columns when extended (g, h, bd, be, bf, i, j and the bool k) and 7 otherwise.
		/// Status uses the same layout without i.
		/// </summary>
		protected void AddDetailColumns()
		{
			this.Table.Columns.Add(ColumnNames.g, typeof(string));
			this.Table.Columns.Add(ColumnNames.h, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			this.Table.Columns.Add(ColumnNames.j, typeof(string));
			this.Table.Columns.Add(ColumnNames.k, typeof(bool));
		}

		/// <summary>
		/// Has three optional columns (bd, w, z), so it yields 23 columns when extended and 20
		/// otherwise. Column p is typed object here and in AddAccountColumns but string in the
		/// Order and Extended schemas. Here w, x, y come before z, aa, ab, which is the reverse of
		/// the Order layout.
		/// </summary>
		protected void AddInvoiceColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			this.Table.Columns.Add(ColumnNames.l, typeof(int));
			this.Table.Columns.Add(ColumnNames.n, typeof(string));
			this.Table.Columns.Add(ColumnNames.o, typeof(bool));
			this.Table.Columns.Add(ColumnNames.p, typeof(object));
			this.Table.Columns.Add(ColumnNames.q, typeof(int));
			this.Table.Columns.Add(ColumnNames.r, typeof(int));
			this.Table.Columns.Add(ColumnNames.s, typeof(int));
			this.Table.Columns.Add(ColumnNames.t, typeof(int));
			this.Table.Columns.Add(ColumnNames.u, typeof(int));
			this.Table.Columns.Add(ColumnNames.v, typeof(int));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.w, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.x, typeof(string));
			this.Table.Columns.Add(ColumnNames.y, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.z, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.aa, typeof(string));
			this.Table.Columns.Add(ColumnNames.ab, typeof(string));
			this.Table.Columns.Add(ColumnNames.cn, typeof(int));
			this.Table.Columns.Add(ColumnNames.co, typeof(int));
			this.Table.Columns.Add(ColumnNames.cp, typeof(string));
		}

		/// <summary>
		/// Yields 7 columns when extended (bd, be, bf, i, c, d, e) and 5 otherwise. All columns are
		/// strings.
		/// </summary>
		protected void AddShortColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
		}

		/// <summary>
		/// Matches the Short layout without i, giving 6 columns when extended and 4 otherwise.
		/// </summary>
		protected void AddListColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
		}

		/// <summary>
		/// Yields 14 columns when extended and 12 otherwise. Only bp is an int; every other column
		/// is a string.
		/// </summary>
		protected void AddAddressColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bh, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.bi, typeof(string));
			this.Table.Columns.Add(ColumnNames.bj, typeof(string));
			this.Table.Columns.Add(ColumnNames.bk, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bl, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.bm, typeof(string));
			this.Table.Columns.Add(ColumnNames.bn, typeof(string));
			this.Table.Columns.Add(ColumnNames.bo, typeof(string));
			this.Table.Columns.Add(ColumnNames.bp, typeof(int));
			this.Table.Columns.Add(ColumnNames.an, typeof(string));
			this.Table.Columns.Add(ColumnNames.ao, typeof(string));
			this.Table.Columns.Add(ColumnNames.bq, typeof(string));
			this.Table.Columns.Add(ColumnNames.br, typeof(string));
			this.Table.Columns.Add(ColumnNames.bs, typeof(string));
		}

		/// <summary>
		/// Mixes string, bool, int and long columns, with b7 the only long column in these schemas.
		/// The optional columns are bd and bt, so it yields 23 columns when extended and 21
		/// otherwise.
		/// </summary>
		protected void AddPaymentColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bt, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.bu, typeof(string));
			this.Table.Columns.Add(ColumnNames.bv, typeof(string));
			this.Table.Columns.Add(ColumnNames.bw, typeof(bool));
			this.Table.Columns.Add(ColumnNames.bx, typeof(bool));
			this.Table.Columns.Add(ColumnNames.by, typeof(bool));
			this.Table.Columns.Add(ColumnNames.bz, typeof(string));
			this.Table.Columns.Add(ColumnNames.b0, typeof(int));
			this.Table.Columns.Add(ColumnNames.b1, typeof(int));
			this.Table.Columns.Add(ColumnNames.b2, typeof(string));
			this.Table.Columns.Add(ColumnNames.b3, typeof(bool));
			this.Table.Columns.Add(ColumnNames.b4, typeof(bool));
			this.Table.Columns.Add(ColumnNames.b5, typeof(string));
			this.Table.Columns.Add(ColumnNames.l, typeof(int));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			this.Table.Columns.Add(ColumnNames.b6, typeof(string));
			this.Table.Columns.Add(ColumnNames.b7, typeof(long));
			this.Table.Columns.Add(ColumnNames.b8, typeof(int));
			this.Table.Columns.Add(ColumnNames.b9, typeof(string));
			this.Table.Columns.Add(ColumnNames.ca, typeof(bool));
		}

		/// <summary>
		/// Yields 8 columns when extended (c, d, e, bd, be, bf, i, l) and 6 otherwise. The final
		/// column l is an int.
		/// </summary>
		protected void AddMemberColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			this.Table.Columns.Add(ColumnNames.l, typeof(int));
		}

		/// <summary>
		/// Yields 21 columns when extended and 18 otherwise, with ayq, z and w optional. Here z,
		/// aa, ab come before w, x, y, unlike in the Invoice layout, so the same names sit at
		/// different positions.
		/// </summary>
		protected void AddOrderColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.ayq, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.ad, typeof(string));
			this.Table.Columns.Add(ColumnNames.ae, typeof(string));
			this.Table.Columns.Add(ColumnNames.l, typeof(int));
			this.Table.Columns.Add(ColumnNames.af, typeof(string));
			this.Table.Columns.Add(ColumnNames.ag, typeof(bool));
			this.Table.Columns.Add(ColumnNames.ah, typeof(bool));
			this.Table.Columns.Add(ColumnNames.ai, typeof(string));
			this.Table.Columns.Add(ColumnNames.p, typeof(string));
			this.Table.Columns.Add(ColumnNames.q, typeof(int));
			this.Table.Columns.Add(ColumnNames.r, typeof(int));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.z, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.aa, typeof(string));
			this.Table.Columns.Add(ColumnNames.ab, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.w, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.x, typeof(string));
			this.Table.Columns.Add(ColumnNames.y, typeof(string));
			this.Table.Columns.Add(ColumnNames.s, typeof(int));
			this.Table.Columns.Add(ColumnNames.t, typeof(int));
			this.Table.Columns.Add(ColumnNames.u, typeof(int));
			this.Table.Columns.Add(ColumnNames.v, typeof(int));
		}

		protected void AddStockColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.i, typeof(string));
			this.Table.Columns.Add(ColumnNames.bp, typeof(int));
			this.Table.Columns.Add(ColumnNames.bq, typeof(string));
		}

		/// <summary>
		/// Yields 8 columns when extended and 7 otherwise. It ends with b and the DateTime columns
		/// cj and ck, the same tail as Schedule and History.
		/// </summary>
		protected void AddDateRangeColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.cb, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.cc, typeof(string));
			this.Table.Columns.Add(ColumnNames.cd, typeof(string));
			this.Table.Columns.Add(ColumnNames.cf, typeof(string));
			this.Table.Columns.Add(ColumnNames.cg, typeof(string));
			this.Table.Columns.Add(ColumnNames.b, typeof(string));
			this.Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
			this.Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
		}

		/// <summary>
		/// Only cb is optional, so it yields 19 columns when extended and 18 otherwise. The int run
		/// stops at u, with no v, and the table ends with cn, co and cp like Invoice.
		/// </summary>
		protected void AddAccountColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.cb, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.cc, typeof(string));
			this.Table.Columns.Add(ColumnNames.cd, typeof(string));
			this.Table.Columns.Add(ColumnNames.ai, typeof(string));
			this.Table.Columns.Add(ColumnNames.l, typeof(int));
			this.Table.Columns.Add(ColumnNames.ce, typeof(string));
			this.Table.Columns.Add(ColumnNames.ch, typeof(bool));
			this.Table.Columns.Add(ColumnNames.ci, typeof(string));
			this.Table.Columns.Add(ColumnNames.o, typeof(bool));
			this.Table.Columns.Add(ColumnNames.p, typeof(object));
			this.Table.Columns.Add(ColumnNames.q, typeof(int));
			this.Table.Columns.Add(ColumnNames.r, typeof(int));
			this.Table.Columns.Add(ColumnNames.s, typeof(int));
			this.Table.Columns.Add(ColumnNames.t, typeof(int));
			this.Table.Columns.Add(ColumnNames.u, typeof(int));
			this.Table.Columns.Add(ColumnNames.b, typeof(string));
			this.Table.Columns.Add(ColumnNames.cn, typeof(int));
			this.Table.Columns.Add(ColumnNames.co, typeof(int));
			this.Table.Columns.Add(ColumnNames.cp, typeof(string));
		}

		/// <summary>
		/// Yields 9 columns when extended and 7 otherwise, with c and aj optional. The last two
		/// columns, an and ao, also appear in Address.
		/// </summary>
		protected void AddContactColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.aj, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.ak, typeof(string));
			this.Table.Columns.Add(ColumnNames.al, typeof(string));
			this.Table.Columns.Add(ColumnNames.am, typeof(string));
			this.Table.Columns.Add(ColumnNames.an, typeof(string));
			this.Table.Columns.Add(ColumnNames.ao, typeof(string));
		}

		/// <summary>
		/// The widest schema: 31 columns when extended and 27 otherwise, with ayq, ap, z and w
		/// optional. The @ prefix lets the C# keyword as serve as a member name. It starts with the
		/// Order sequence ayq, ad, ae and ends with the DateTime columns a2 and a3.
		/// </summary>
		protected void AddExtendedColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.ayq, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.ad, typeof(string));
			this.Table.Columns.Add(ColumnNames.ae, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.ap, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.aq, typeof(string));
			this.Table.Columns.Add(ColumnNames.ar, typeof(string));
			this.Table.Columns.Add(ColumnNames.@as, typeof(string));
			this.Table.Columns.Add(ColumnNames.p, typeof(string));
			this.Table.Columns.Add(ColumnNames.q, typeof(int));
			this.Table.Columns.Add(ColumnNames.r, typeof(int));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.z, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.aa, typeof(string));
			this.Table.Columns.Add(ColumnNames.ab, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.w, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.x, typeof(string));
			this.Table.Columns.Add(ColumnNames.y, typeof(string));
			this.Table.Columns.Add(ColumnNames.s, typeof(int));
			this.Table.Columns.Add(ColumnNames.t, typeof(int));
			this.Table.Columns.Add(ColumnNames.u, typeof(int));
			this.Table.Columns.Add(ColumnNames.v, typeof(int));
			this.Table.Columns.Add(ColumnNames.at, typeof(string));
			this.Table.Columns.Add(ColumnNames.au, typeof(string));
			this.Table.Columns.Add(ColumnNames.av, typeof(bool));
			this.Table.Columns.Add(ColumnNames.aw, typeof(string));
			this.Table.Columns.Add(ColumnNames.ax, typeof(bool));
			this.Table.Columns.Add(ColumnNames.ay, typeof(bool));
			this.Table.Columns.Add(ColumnNames.az, typeof(int));
			this.Table.Columns.Add(ColumnNames.a0, typeof(bool));
			this.Table.Columns.Add(ColumnNames.a1, typeof(bool));
			this.Table.Columns.Add(ColumnNames.a2, typeof(DateTime));
			this.Table.Columns.Add(ColumnNames.a3, typeof(DateTime));
		}

		/// <summary>
		/// Yields 6 string columns when extended and 4 otherwise. Column a is optional here,
		/// although the Name schema always includes it.
		/// </summary>
		protected void AddBriefColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.a, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.cl, typeof(string));
			this.Table.Columns.Add(ColumnNames.cm, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.a4, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.a5, typeof(string));
			this.Table.Columns.Add(ColumnNames.a6, typeof(string));
		}

		/// <summary>
		/// Yields 9 columns when extended and 7 otherwise. It ends with one string column, a7, and
		/// two bool columns, a8 and a9.
		/// </summary>
		protected void AddProductColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.c, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.d, typeof(string));
			this.Table.Columns.Add(ColumnNames.e, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.a7, typeof(string));
			this.Table.Columns.Add(ColumnNames.a8, typeof(bool));
			this.Table.Columns.Add(ColumnNames.a9, typeof(bool));
		}

		/// <summary>
		/// Yields 7 columns when extended and 6 otherwise, with only bd optional.
		/// </summary>
		protected void AddStatusColumns()
		{
			this.Table.Columns.Add(ColumnNames.g, typeof(string));
			this.Table.Columns.Add(ColumnNames.h, typeof(string));
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.j, typeof(string));
			this.Table.Columns.Add(ColumnNames.k, typeof(bool));
		}

		/// <summary>
		/// Yields 7 columns when extended and 6 otherwise, with only bd optional. It ends with the
		/// DateTime columns cj and ck.
		/// </summary>
		protected void AddScheduleColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.bg, typeof(string));
			this.Table.Columns.Add(ColumnNames.b, typeof(string));
			this.Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
			this.Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
		}

		/// <summary>
		/// Yields 9 columns when extended and 8 otherwise. ba is a string and bb and bc are bools,
		/// followed by b, cj and ck.
		/// </summary>
		protected void AddHistoryColumns()
		{
			if (this.IncludeExtended)
			{
				this.Table.Columns.Add(ColumnNames.bd, typeof(string));
			}
			this.Table.Columns.Add(ColumnNames.be, typeof(string));
			this.Table.Columns.Add(ColumnNames.bf, typeof(string));
			this.Table.Columns.Add(ColumnNames.ba, typeof(string));
			this.Table.Columns.Add(ColumnNames.bb, typeof(bool));
			this.Table.Columns.Add(ColumnNames.bc, typeof(bool));
			this.Table.Columns.Add(ColumnNames.b, typeof(string));
			this.Table.Columns.Add(ColumnNames.cj, typeof(DateTime));
			this.Table.Columns.Add(ColumnNames.ck, typeof(DateTime));
		}

		/// <summary>
		/// Replaces Commands with a new one-element array, so any commands held before are dropped.
		/// The command placed in m_deleteCommand comes from Connection, so Initialize must have
		/// run, and Dispose must not have cleared the connection yet.
		/// </summary>
		protected RowCommand CreateCommandRow()
		{
			this.Commands = new RowCommand[1];
			RowCommand rowCommand = new RowCommand();
			this.Commands[0] = rowCommand;
			rowCommand.m_deleteCommand = this.Connection.CreateCommand();
			return rowCommand;
		}

		/// <summary>
		/// With Arguments = {"x"}, index 0 returns "x" and index 1 returns null. A null result can
		/// therefore mean either a missing argument or a stored null entry. A negative index passes
		/// the check and reaches the array access.
		/// </summary>
		protected string GetArgument(int index)
		{
			if (this.Arguments == null || index >= this.Arguments.Length)
			{
				return null;
			}
			return this.Arguments[index];
		}
	}
}
