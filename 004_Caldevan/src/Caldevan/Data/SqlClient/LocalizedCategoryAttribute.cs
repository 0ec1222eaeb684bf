/*
 * Category attribute whose shown text is looked up: the base CategoryAttribute passes the tag to
 * GetLocalizedString, which returns ResourceLookup's message for it.
 */
using System;

using Core.Common;

namespace Caldevan.Data.SqlClient
{
    [AttributeUsage(AttributeTargets.All)]
    sealed class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        public LocalizedCategoryAttribute(String category)
            : base(category)
        {
        }
        protected override string GetLocalizedString(string categoryTag)
        {
            return ResourceLookup.LookupMessage(categoryTag);
        }
    }
}
