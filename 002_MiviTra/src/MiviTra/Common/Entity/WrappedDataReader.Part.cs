using System;

namespace MiviTra.Common.Entity
{
	internal abstract partial class WrappedDataReader
	{
		/// <summary>
		/// Gets the value of the specified column from the wrapped reader.
		/// </summary>
		public override Object GetValue(Int32 ordinal)
		{
			return InnerReader.GetValue(ordinal);
		}

		public override Type GetFieldType(Int32 ordinal)
		{
			return InnerReader.GetFieldType(ordinal);
		}

		public override string GetDataTypeName(Int32 ordinal)
		{
			return InnerReader.GetDataTypeName(ordinal);
		}
	}
}
