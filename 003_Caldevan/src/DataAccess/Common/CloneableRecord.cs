/*
 * An abstract cloneable record carrying two settable values, an int Index and a long Position,
 * with no validation on either; derived classes supply Clone.
 */
namespace DataAccess.Common
{
    using System;

    abstract internal class CloneableRecord : ICloneable
    {
        private int index;
        private long position;

        public abstract Object Clone();

        internal int Index
        {
            get { return index; }
            set { index = value; }
        }

        internal long Position
        {
            get { return position; }
            set { position = value; }
        }
    }
}
