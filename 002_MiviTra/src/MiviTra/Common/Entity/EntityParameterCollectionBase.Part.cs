/*
 * Keeps two lists in step: the provider's own parameter collection and the list of wrappers around
 * its parameters. Every add, insert and set writes to both at the same index, so an index found in
 * one is valid in the other. Lookups accept either a wrapper or the provider parameter it wraps.
 */
namespace MiviTra.Common.Entity
{
    using System.Data.Common;

    internal abstract partial class EntityParameterCollectionBase
    {
        /// <summary>
        /// Adds a wrapper and its wrapped parameter at the same index; a provider parameter is
        /// wrapped first.
        /// </summary>
        public override int Add(object value)
        {
            // A wrapper is used as given. Any other value is cast to DbParameter and wrapped, so a
            // value of another type fails with an InvalidCastException before either list changes.
            EntityParameterBase wrapper = AsWrapper(value);
            innerCollection.Add(wrapper.InnerDbParameter);
            wrappedParameters.Add(wrapper);
            // This is the index of the new entry, the same in both lists while they stay aligned;
            // for example, adding to a collection of two returns 2.
            return wrappedParameters.Count - 1;
        }

        public override void AddRange(System.Array values)
        {
            foreach (object value in values)
            {
                Add(value);
            }
        }

        public override bool Contains(object value)
        {
            return IndexOf(value) >= 0;
        }

        public override int IndexOf(object value)
        {
            for (int i = 0; i < wrappedParameters.Count; i++)
            {
                // Matching is by reference, not by parameter name or value.
                if (ReferenceEquals(wrappedParameters[i], value) || ReferenceEquals(wrappedParameters[i].InnerDbParameter, value))
                {
                    return i;
                }
            }
            return -1;
        }

        public override void Insert(int index, object value)
        {
            EntityParameterBase wrapper = AsWrapper(value);
            innerCollection.Insert(index, wrapper.InnerDbParameter);
            wrappedParameters.Insert(index, wrapper);
        }

        public override void Remove(object value)
        {
            int i = IndexOf(value);
            if (i >= 0)
            {
                RemoveAt(i);
            }
        }

        protected override void SetParameter(int index, DbParameter value)
        {
            EntityParameterBase wrapper = AsWrapper(value);
            innerCollection[index] = wrapper.InnerDbParameter;
            wrappedParameters[index] = wrapper;
        }

        protected override void SetParameter(string parameterName, DbParameter value)
        {
            SetParameter(IndexOf(parameterName), value);
        }

        private EntityParameterBase AsWrapper(object value)
        {
            EntityParameterBase wrapper = value as EntityParameterBase;
            return wrapper ?? WrapParameter((DbParameter)value);
        }
    }
}
