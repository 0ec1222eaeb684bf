/*
 * Keeps the ordered list of PsqlParameter objects for a command and implements
 * DbParameterCollection over it. All the typed overloads funnel into Add(object), Insert, Remove
 * or SetParameter. Every mutator calls MarkChanged, BindBatch clears the flag, and CanBindCount
 * reads it, so an earlier binding is reused only while the collection is untouched and the row
 * count fits. Name lookups go through FindParameterIndex, and VerifyName gives unnamed parameters
 * generated names. Internal helpers count and pick the arguments actually sent, skipping
 * return-value parameters and, in some helpers, inputs whose Value is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Caldevan.Data.SqlClient
{
    public sealed partial class PsqlParameterCollection : DbParameterCollection
    {
        internal const string RevisionTag = "$Revision$";

        /// <summary>
        /// Backing list for every accessor; Count still treats a null list as empty.
        /// </summary>
        private List<PsqlParameter> items;
        private ArrayList auxiliaryList = new ArrayList();
        /// <summary>
        /// BindBatch checks whether this list held values from an earlier pass before it empties
        /// it, and that choice sets the deletion offset passed to every argument bind.
        /// </summary>
        internal Caldevan.Data.SqlClient.Connector.ParameterValueList ParameterValues
			= new Caldevan.Data.SqlClient.Connector.ParameterValueList();
        internal Caldevan.Data.SqlClient.Connector.ParameterInfoList ParameterInfos
			= new Caldevan.Data.SqlClient.Connector.ParameterInfoList();

        /// <summary>
        /// True from construction and after any mutation, and false only after BindBatch. While it
        /// is true, CanBindCount refuses to reuse the earlier binding.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Upper bound on the rows an earlier binding can serve; it is written only through
        /// ArrayBindCountInitial.
        /// </summary>
        private int arrayBindCount;

        /// <summary>
        /// Starts out marked as changed, so the first CanBindCount call returns false.
        /// </summary>
        public PsqlParameterCollection()
        {
            this.changed = true;
            this.items = new List<PsqlParameter>();
        }

        /// <summary>
        /// This overload and the typed ones below all pass through Add(object), so validation, the
        /// ownership check and automatic naming happen in one place. Each returns the same instance
        /// it added.
        /// </summary>
        public PsqlParameter Add(PsqlParameter parameter)
        {
            this.Add((object)parameter);
            return parameter;
        }

        public PsqlParameter Add(string parameterName, PsqlDbType type)
        {
            PsqlParameter value = new PsqlParameter(parameterName, type);
            this.Add((object)value);
            return value;
        }

        /// <summary>
        /// Marked obsolete as an error, so any call to it fails to compile; AddWithValue builds the
        /// same parameter.
        /// </summary>
        [Obsolete("This Add overload is obsolete, use AddWithValue", true)]
        public PsqlParameter Add(string parameterName, object value)
        {
            PsqlParameter param = new PsqlParameter(parameterName, value);
            this.Add((object)param);
            return param;
        }

        public PsqlParameter Add(string parameterName, PsqlDbType dbType, int size)
        {
            PsqlParameter param = new PsqlParameter(parameterName, dbType, size);
            this.Add((object)param);
            return param;
        }

        public PsqlParameter Add(string parameterName,
            PsqlDbType dbType, int size, string sourceColumn)
        {
            PsqlParameter param = new PsqlParameter(parameterName, dbType, size, sourceColumn);
            this.Add((object)param);
            return param;
        }

        public PsqlParameter Add(string parameterName,
            PsqlDbType dbType, int size, ParameterDirection direction,
            bool isNullable, byte precision, byte scale, string sourceColumn,
            DataRowVersion sourceVersion, object paramValue)
        {
            PsqlParameter param = new PsqlParameter(parameterName, dbType,
                size, direction, isNullable, precision, scale, sourceColumn,
                sourceVersion, paramValue);
            this.Add((object)param);
            return param;
        }

        /// <summary>
        /// The change flag is set before validation, so even a rejected value leaves the collection
        /// marked changed. VerifyName with -1 throws when CompareExchangeValue reports another
        /// collection, or reports this one while the parameter is already listed. Otherwise the
        /// parameter is appended and its position, Count - 1, is returned.
        /// </summary>
        public override int Add(object value)
        {
            this.MarkChanged();
            this.Validate(value);
            this.VerifyName(-1, value);

            this.items.Add((PsqlParameter)value);
            return this.Count - 1;
        }

        /// <summary>
        /// Every element is type-checked before any is added, so a null or wrong-typed element
        /// leaves the list unchanged. An ownership error in the second loop still leaves the
        /// elements before it added.
        /// </summary>
        public override void AddRange(Array values)
        {
            this.MarkChanged();
            if (values == null)
            {
                throw Core.Common.CommonHelper.NewArgumentNullException("values");
            }

            foreach (object value in values)
            {
                this.Validate(value);
            }
            foreach (DbParameter value in values)
            {
                this.VerifyName(-1, value);
                this.items.Add((PsqlParameter)value);
            }
        }

        public void AddRange(PsqlParameter[] values)
        {
            this.AddRange((Array)values);
        }

        public PsqlParameter AddWithValue(string parameterName, object value)
        {
            PsqlParameter tPsqlParameter = new PsqlParameter(parameterName, value);
            this.Add((object)tPsqlParameter);
            return tPsqlParameter;
        }

        /// <summary>
        /// Calls ClearPendingValue on each parameter before emptying the list, as single removals
        /// and replacements also do.
        /// </summary>
        public override void Clear()
        {
            this.MarkChanged();
            List<PsqlParameter> lparams = this.items;
            if (lparams != null)
            {
                foreach (PsqlParameter lparam in lparams)
                {
                    lparam.ClearPendingValue();
                }
                lparams.Clear();
            }
        }

        /// <summary>
        /// Matches by reference through IndexOf(object); the string overload matches by name
        /// instead.
        /// </summary>
        public override bool Contains(object value)
        {
            return (-1 != this.IndexOf(value));
        }

        public bool Contains(PsqlParameter param)
        {
            return (-1 != this.IndexOf(param));
        }

        public override bool Contains(string parameterName)
        {
            return (-1 != this.IndexOf(parameterName));
        }

        public override void CopyTo(Array array, int index)
        {
            ((ICollection)this.items).CopyTo(array, index);
        }

        public void CopyTo(PsqlParameter[] array, int index)
        {
            this.items.CopyTo(array, index);
        }

        public override int Count
        {
            get
            {
                if (null == this.items)
                {
                    return 0;
                }
                return this.items.Count;
            }
        }

        public override bool IsFixedSize
        {
            get
            {
                return ((IList)this.items).IsFixedSize;
            }
        }

        public override bool IsSynchronized
        {
            get
            {
                return ((ICollection)this.items).IsSynchronized;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return ((IList)this.items).IsReadOnly;
            }
        }

        public override IEnumerator GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        public override object SyncRoot
        {
            get
            {
                return ((ICollection)this.items).SyncRoot;
            }
        }

        /// <summary>
        /// Matches by reference, not by name, so an equivalent parameter that is a different object
        /// gives -1. A null value returns -1 without validation.
        /// </summary>
        public override int IndexOf(object value)
        {
            if (null != value)
            {
                this.Validate(value);   // may throw if invalid
                List<PsqlParameter> lparams = this.items;
                if (null != lparams)
                {
                    int i = 0, count = lparams.Count;
                    for (; i < count; ++i)
                    {
                        if (value == lparams[i])
                        {
                            return i;
                        }
                    }
                }
            }
            return (-1);
        }

        public int IndexOf(PsqlParameter param)
        {
            return this.IndexOf((object)param);
        }

        /// <summary>
        /// Because of FindParameterIndex's two passes, a CompareReferences match anywhere in the
        /// list wins over an earlier CompareStringsInvariant match.
        /// </summary>
        public override int IndexOf(string parameterName)
        {
            return PsqlParameterCollection.FindParameterIndex((IEnumerable)
                this.items, parameterName);
        }

        /// <summary>
        /// Uses the same -1 ownership check as Add. The position is checked only by List.Insert,
        /// which accepts 0 through Count.
        /// </summary>
        public override void Insert(int index, object value)
        {
            this.MarkChanged();
            this.Validate(value);
            this.VerifyName(-1, (PsqlParameter)value);
            this.items.Insert(index, (PsqlParameter)value);
        }

        public void Insert(int index, PsqlParameter param)
        {
            this.Insert(index, (object)param);
        }

        /// <summary>
        /// A listed parameter is removed by position. For one that is not listed,
        /// CompareExchangeValue(null, this) is called, and the method throws unless that call
        /// returns this collection.
        /// </summary>
        public override void Remove(object value)
        {
            this.MarkChanged();
            this.Validate(value);

            int index = this.IndexOf(value);
            if (-1 != index)
            {
                this.RemoveIndexInternal(index);
            }
            else if ((object)this != ((PsqlParameter)value).CompareExchangeValue(null, this))
            {
                throw Core.Common.CommonHelper.CollectionRemoveInvalidObject(this.ItemType, (ICollection)this);
            }
        }

        public void Remove(PsqlParameter param)
        {
            this.Remove((object)param);
        }

        /// <summary>
        /// ValidateIndex throws for an index below 0 or at or beyond Count before anything is
        /// removed.
        /// </summary>
        public override void RemoveAt(int index)
        {
            this.MarkChanged();
            this.ValidateIndex(index);
            this.RemoveIndexInternal(index);
        }

        public override void RemoveAt(string parameterName)
        {
            this.MarkChanged();
            int index = this.IndexOf(parameterName);
            if (index < 0)
            {
                throw Core.Common.CommonHelper.CollectionIndexString(parameterName, this, this.ItemType);
            }
            this.RemoveIndexInternal(index);
        }

        public PsqlParameter this[int index]
        {
            get
            {
                return (PsqlParameter)this.GetParameter(index);
            }
            set
            {
                this.SetParameter(index, value);
            }
        }

        /// <summary>
        /// An unknown name gives index -1, so both the getter and the setter fail in ValidateIndex
        /// rather than returning null or adding a parameter.
        /// </summary>
        public PsqlParameter this[string parameterName]
        {
            get
            {
                int index = this.IndexOf(parameterName);
                return (PsqlParameter)this.GetParameter(index);
            }
            set
            {
                int index = this.IndexOf(parameterName);
                this.SetParameter(index, value);
            }
        }

        /// <summary>
        /// Two passes: a match by CompareReferences is taken first, and CompareStringsInvariant is tried over
        /// the whole list only if CompareReferences matched nothing.
        /// </summary>
        internal static int FindParameterIndex(IEnumerable value, string parameterName)
        {
            // A null enumerable gives -1. Each pass restarts the index at 0, so either pass
            // returns a list position.
            if (null != value)
            {
				int index = 0;
                foreach (DbParameter parameter in value)
                {
                    if (0 == Core.Common.CommonHelper.CompareReferences(parameterName, parameter.ParameterName))
                    {
                        return index;
                    }
                    ++index;
                }
				index = 0;
                foreach (DbParameter parameter in value)
                {
                    if (0 == Core.Common.CommonHelper.CompareStringsInvariant(parameterName, parameter.ParameterName))
                    {
						return index;
                    }
                    ++index;
                }
            }
            return (-1);
        }

        /// <summary>
        /// Only parameters whose direction is exactly Input count; Output or InputOutput parameters
        /// of these types are ignored.
        /// </summary>
        internal bool HasBinaryInput()
        {
            foreach (PsqlParameter parameter in this)
            {
                if ((PsqlDbType.Binary == parameter.PsqlDbType ||
                    PsqlDbType.LongVarBinary == parameter.PsqlDbType ||
                    PsqlDbType.LongVarChar == parameter.PsqlDbType) &&
                    ParameterDirection.Input == parameter.Direction)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: with ArrayBindCountInitial at 10 and no edits since the last BindBatch, 8 rows
        /// returns true and 12 returns false. Any mutation since then returns false whatever the
        /// count.
        /// </summary>
        internal bool CanBindCount(int iRowCount)
        {
            if (this.changed)
            {
                return false;
            }
            else if (iRowCount > this.arrayBindCount)
            {
                return false;
            }
            return true;
        }

		internal void BindBatch(
			ServerConnection c, int iRowCount, int dataOffset, int iColOffset,
			bool bIsInitialSet, int executeType, int iFirstRow, int iLastRow,
			bool bFromFillParams = false
			)
        {
            // Cleared first, so the flag resets even when the empty-collection or zero-row case
            // returns below.
            this.changed = false;

            if (this.Count == 0 || iRowCount == 0)
            {
                return;
            }

            // iDelOffset is 1 when the value list held entries from an earlier pass and 0
            // otherwise, and the list is emptied before binding.
            int iArgID = 0;
            int iDelOffset = 0;
            if (this.ParameterValues.Count > 0)
                iDelOffset = 1;
            this.ParameterValues.Clear();

            // For executeType 0 on a set that is not the initial one, binding walks iLastRow
            // parameters starting at position iFirstRow. For example, 2 and 3 bind positions 2, 3
            // and 4. Otherwise it starts at the first parameter. Either way iArgID numbers the
            // bound parameters from 0 and stops at iRowCount, and a position past Count throws in
            // the indexer.
            if (executeType == 0 && !bIsInitialSet)
            {
                for (int iParamNdx = iFirstRow; iParamNdx < iFirstRow + iLastRow; ++iParamNdx)
                {
                    PsqlParameter param = this[iParamNdx];
                    this.BindParamToArgument(dataOffset, c, iRowCount,
                        bFromFillParams, iColOffset, iDelOffset, iArgID, param);

                    iArgID++;
                    if (iArgID == iRowCount)
                        break;
                }
            }
            else
            {
                foreach (PsqlParameter param in this)
                {
                    this.BindParamToArgument(dataOffset, c, iRowCount,
                        bFromFillParams, iColOffset, iDelOffset, iArgID, param);
                    iArgID++;
                    if (iArgID == iRowCount)
                        break;
                }
            }
        }

        /// <summary>
        /// Skips return-value parameters and Input parameters whose Value is C# null; DBNull.Value
        /// is counted. Example: ReturnValue, Input null, Input 5 and Output give 2.
        /// </summary>
        internal int ActualArgumentCount
        {
            get
            {
                int count = 0;
                foreach (PsqlParameter parameter in this)
                {
                    if (parameter.Direction == ParameterDirection.ReturnValue)
                    {
                        // skip returnvalue
                    }
                    else if ((parameter.Direction == ParameterDirection.Input) &&
                             (parameter.Value == null))
                    {
                        // skip null input parameters
                    }
                    else
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Keeps Input parameters with null values, so the example list above gives 3.
        /// </summary>
        internal int ActualArgumentCountIncludingDefaults
        {
            get
            {
                int count = 0;
                foreach (PsqlParameter parameter in this)
                {
                    if (parameter.Direction == ParameterDirection.ReturnValue)
                    {
                        // skip returnvalue
                    }
                    else
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// index counts only the parameters ActualArgumentCount counts, so 0 is the first one that
        /// is neither a return value nor a null input. Past the end the result is null.
        /// </summary>
        internal PsqlParameter GetActualArgument(int index)
        {
            int ndx = 0;
            foreach (PsqlParameter parameter in this)
            {
                if (parameter.Direction == ParameterDirection.ReturnValue)
                {
                    // skip returnvalue
                }
                else if ((parameter.Direction == ParameterDirection.Input) &&
                         (parameter.Value == null))
                {
                    // skip null input parameters
                }
                else if (index == ndx)
                {
                    return parameter;
                }
                else
                {
                    ndx++;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first return-value parameter in list order, or null if there is none.
        /// </summary>
        internal PsqlParameter ReturnValueParameter
        {
            get
            {
                foreach (PsqlParameter parameter in this)
                {
                    if (parameter.Direction == ParameterDirection.ReturnValue)
                    {
                        return parameter;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Skips only return-value parameters, so its positions line up with
        /// ActualArgumentCountIncludingDefaults rather than ActualArgumentCount.
        /// </summary>
        internal PsqlParameter GetArgumentAt(int index)
        {
            int intIndex = 0;
            foreach (PsqlParameter psqlParam in this)
            {
                if (psqlParam.Direction != ParameterDirection.ReturnValue)
                {
                    if (index == intIndex)
                        return psqlParam;

                    intIndex++;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by reference and returns Int32.MaxValue instead of -1 when the parameter is not
        /// listed, so the result compares greater than any valid position.
        /// </summary>
        internal int IndexOfReference(PsqlParameter ppParam)
        {
            int intIndex = 0;
            foreach (PsqlParameter psqlParam in this)
            {
                if ((object)psqlParam == (object)ppParam)
                    return intIndex;
                
                intIndex++;
            }

            return Int32.MaxValue;
        }

        /// <summary>
        /// The lengths must agree, and then each pair is compared in order with IsEquivalentTo. A
        /// null on either side at any position makes the result false, and two empty sets match.
        /// </summary>
        internal bool MatchesParameters(PsqlParameter[] tTarg)
        {
            bool bMatch = (tTarg.Length == this.Count);
            if (bMatch)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (tTarg[i] != null && this[i] != null)
                    {
                        bMatch = tTarg[i].IsEquivalentTo(this[i]);
                        if (!bMatch)
                            break;
                    }
                    else
                        return false;
                }
            }               
            return bMatch;
        }

        #region DbParameterCollection

        /// <summary>
        /// Checks the index before ReplaceInternal swaps the item and clears the pending value of
        /// the replaced parameter.
        /// </summary>
        protected override void SetParameter(int index, DbParameter value)
        {
            this.MarkChanged();
            this.ValidateIndex(index);
            this.ReplaceInternal(index, value);
        }

        /// <summary>
        /// Unlike the string indexer, an unknown name throws a name error here instead of an index
        /// error.
        /// </summary>
        protected override void SetParameter(string parameterName, DbParameter value)
        {
            this.MarkChanged();
            int index = this.IndexOf(parameterName);
            if (index < 0)
            {
                throw Core.Common.CommonHelper.CollectionIndexString(parameterName, this, this.ItemType);
            }
            this.ReplaceInternal(index, value);
        }

        /// <summary>
        /// An unknown name gives -1, so ValidateIndex throws an index error rather than a name
        /// error.
        /// </summary>
        protected override DbParameter GetParameter(string parameterName)
        {
            int index = this.IndexOf(parameterName);
            return (PsqlParameter)this.GetParameter(index);
        }

        protected override DbParameter GetParameter(int index)
        {
            this.ValidateIndex(index);
            return this.items[index];
        }
        #endregion

        /// <summary>
        /// After this call, CanBindCount returns false until the next BindBatch.
        /// </summary>
        internal void MarkChanged()
        {
            this.changed = true;
        }

        /// <summary>
        /// index is the slot the parameter must already hold: -1 for new entries, or the target
        /// slot for replacements. A non-null result from CompareExchangeValue(this, null) must be
        /// this collection, and the parameter must then sit at index, or an exception is thrown.
        /// </summary>
        private void VerifyName(int index, object value)
        {
            if (null == value)
            {
                throw Core.Common.CommonHelper.CollectionNullValue("value", this, this.ItemType);
            }

            object collection = ((PsqlParameter)value).CompareExchangeValue(this, null);
            if (null != collection)
            {
                if (this != collection)
                {
                    throw Core.Common.CommonHelper.CollectionIsParent(this.ItemType, (IDataParameterCollection)this);
                }
                if (index != this.IndexOf(value))
                {
                    throw Core.Common.CommonHelper.CollectionIsNotParent(this.ItemType, this);
                }
            }

            // An empty name is replaced with 'p' plus the first unused number counting from 1,
            // formatted with the current culture. With p1 and p2 taken, the parameter becomes p3.
            if (((DbParameter)value).ParameterName.Length == 0)
            {
                index = 1;
                string pname;
                do
                {
                    pname = this.ParameterNamePrefix +
                        index.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    ++index;
                } while (-1 != this.IndexOf(pname));

                ((DbParameter)value).ParameterName = pname;
            }
        }

        /// <summary>
        /// Rejects null, and anything not assignable to PsqlParameter, before any cast in the
        /// callers.
        /// </summary>
        private void Validate(object value)
        {
            if (null == value)
            {
                throw Core.Common.CommonHelper.CollectionNullValue("value", this, this.ItemType);
            }
            if (!this.ItemType.IsInstanceOfType(value))
            {
                throw Core.Common.CommonHelper.CollectionInvalidType(this, this.ItemType, value);
            }
        }

        /// <summary>
        /// Removes the parameter from the list first, then clears its pending value.
        /// </summary>
        private void RemoveIndexInternal(int index)
        {
			PsqlParameter parameter = this.items[index];
            this.items.RemoveAt(index);
            parameter.ClearPendingValue();
        }

        private void ValidateIndex(int index)
        {
            if (index < 0 || this.Count <= index)
            {
                throw Core.Common.CommonHelper.CollectionIndexInt32(index, this);
            }
        }

        /// <summary>
        /// Does not call MarkChanged itself; both SetParameter overloads call it before this
        /// method.
        /// </summary>
        private void ReplaceInternal(int index, object value)
        {
			List<PsqlParameter> lparams = this.items;
            this.Validate(value);
            this.VerifyName(index, value);

			PsqlParameter p = lparams[index];
            lparams[index] = (PsqlParameter)value;
            p.ClearPendingValue();
        }

        private Type ItemType
        {
            get
            {
                return typeof(PsqlParameter);
            }
        }

        private string ParameterNamePrefix
        {
            get
            {
                return "p";
            }
        }

        /// <summary>
        /// Compares with the current culture's rules, ignoring case, kana type and width; 0 means
        /// equal.
        /// </summary>
        private int CompareInsensitiveInvariant(string strvalue, string strconst)
        {
            const System.Globalization.CompareOptions coptions = System.Globalization.CompareOptions.IgnoreCase
                                          | System.Globalization.CompareOptions.IgnoreKanaType
                                          | System.Globalization.CompareOptions.IgnoreWidth;

            return (System.Globalization.CultureInfo.CurrentCulture.CompareInfo.Compare(strvalue, strconst, coptions));
        }

        /// <summary>
        /// Linear search that returns the first parameter whose name compares equal under those
        /// rules, or -1.
        /// </summary>
        private int IndexOfByCulture(string parameterName)
        {
			int index = 0;
            foreach (PsqlParameter parameter in this)
            {
                if (0 == this.CompareInsensitiveInvariant(parameter.ParameterName, parameterName))
                {
                    return index;
                }
                ++index;
            }
            return (-1);
        }

        /// <summary>
        /// CanBindCount uses this as the largest row count an earlier binding may serve.
        /// </summary>
        internal int ArrayBindCountInitial
        {
            get
            {
                return this.arrayBindCount;
            }
            set
            {
                this.arrayBindCount = value;
            }
        }

        internal bool HasChanges
        {
            get
            {
                return this.changed;
            }
        }

        /// <summary>
        /// Position of the first return-value parameter, or -1; ReturnValueParameter returns that
        /// same parameter itself.
        /// </summary>
        internal int ReturnValueIndex()
        {
			int num = this.Count;
			for (int i = 0 ; i < num ; i += 1)
			{
				if (this[i].Direction
					== ParameterDirection.ReturnValue)
				{
					return i;
				}
			}
			return (-1);
        }
    }
}
