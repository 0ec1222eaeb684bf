/*
 * Abstract ICloneable base that leaves Clone to derived types and stores an int Count and a long
 * Length.
 */
using System;

namespace Core.Common
{
	internal abstract class CloneableRecord : ICloneable
	{
		public abstract object Clone();

		internal int Count { get { return this.count; } set { this.count = value; } }
		internal long Length { get { return this.length; } set { this.length = value; } }

		private int count;
		private long length;
	}
}
