using System;
using System.ComponentModel;

namespace Caldevan.Data.SqlClient
{
    /// <summary>
    /// Specifies the Attribute that marks properties in PsqlCommandBuilder.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.All)]
    internal sealed class PsqlCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Localized version of the PSQL Attribute that labels properties, particularly in a visual designer.
        /// </summary>
        /// <param name="category">The name of the category.</param>
        public PsqlCategoryAttribute(String category) :
            base(category)
        {
        }

        /// <summary>
        /// This returns the localized version of the PSQL category attribute.
        /// </summary>
        /// <param name="categoryTag">The name of the category to look up.</param>
        /// <returns>The localized version of the PSQL category attribute.</returns>
        protected override String GetLocalizedString(String categoryTag)
        {
            // CategoryAttribute calls this the first time Category is read, so the category shown
            // is the localized text for the tag rather than the tag itself.
            return PsqlUtility.GetLocalizedString(categoryTag);
        }
    }
}
