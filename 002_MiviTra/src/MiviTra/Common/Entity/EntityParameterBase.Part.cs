/*
 * Forwards the source-column mapping and scale of the wrapper straight to the wrapped provider
 * parameter. The wrapper keeps no copy of these values, so any change reaches the provider's
 * parameter at once. The wrapped parameter must be assigned through v_BaseParameter before any of
 * these properties is read or written.
 */
namespace MiviTra.Common.Entity
{
    using System.Data.Common;

    internal abstract partial class EntityParameterBase
    {
        /// <summary>
        /// The wrapped provider parameter.
        /// </summary>
        protected DbParameter v_BaseParameter
        {
            get
            {
                return innerParameter;
            }
            set
            {
                innerParameter = value;
            }
        }

        public override string SourceColumn
        {
            get
            {
                return innerParameter.SourceColumn;
            }
            set
            {
                innerParameter.SourceColumn = value;
            }
        }

        public override bool SourceColumnNullMapping
        {
            get
            {
                return innerParameter.SourceColumnNullMapping;
            }
            set
            {
                innerParameter.SourceColumnNullMapping = value;
            }
        }

        public override byte Scale
        {
            get
            {
                return innerParameter.Scale;
            }
            set
            {
                innerParameter.Scale = value;
            }
        }
    }
}
