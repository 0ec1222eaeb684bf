/*
 * Declares two partial entity classes for SQL generation; each constructor only passes its
 * arguments to the base class constructor.
 */
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using MiviTra.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
	internal sealed partial class GeneratedEntity : EntityBase
	{
		public GeneratedEntity()
		{
		}
	}

	internal partial class FlaggedEntity : EntityWithFlagBase
	{
		internal FlaggedEntity(EntityOptions sqlgen, bool dMLStatement) : 
				base(sqlgen, dMLStatement)
		{
		}

		/// <summary>
		/// Overload taking an integer level instead of an options object; both arguments go
		/// unchanged to the base constructor.
		/// </summary>
		internal FlaggedEntity(int level, bool dMLStatement) : base(level, dMLStatement)
		{
		}
	}
}
