/*
 * A description attribute whose text is a resource key; the first read of Description replaces the
 * stored text with its localized string, and later reads return that cached value.
 */
namespace Caldevan.Data.SqlClient
{
	using System;
	using System.Data.Common;
	using System.ComponentModel;

	[AttributeUsage(AttributeTargets.All)]
	sealed internal class PsqlDescriptionAttribute : DescriptionAttribute 
	{
		public PsqlDescriptionAttribute (string description) : base(description) 
		{
		}
		
		private bool m_replaced = false;

		public override string Description
		{
			get
			{
				if (!m_replaced)
				{
					m_replaced = true;
					DescriptionValue = PsqlUtility.GetLocalizedString(base.Description);
				}
				return base.Description;
			}
		}
	}
}
