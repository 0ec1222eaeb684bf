/*
 * Defines this provider's code-access permission, built on the DBDataPermission base, and the
 * attribute that creates it. The internal constructor taking ConnectionOptions starts with no
 * permission. It then allows exactly the connection string those options produce, with AllowOnly
 * and no further key restrictions. Copy builds a new permission through the private copy
 * constructor, and the attribute's CreatePermission passes the attribute to the base constructor.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;

namespace Caldevan.Data.SqlClient
{
    [Serializable]
    public sealed class PsqlPermission : DBDataPermission
    {
        internal const string footprint = "$Revision$";

        private PsqlPermission(PsqlPermission permission)
            : base(permission)
        {
        }

        internal PsqlPermission(PsqlPermissionAttribute psqlAttribute)
            : base(psqlAttribute)
        {
        }

        internal PsqlPermission(ConnectionOptions psqlConnectionString)
            : base(PermissionState.None)
        {
            // GetConnectionString(false) is called through the base options type, and the string
            // it returns becomes the single allowed entry.
            this.Add(((DataAccess.Common.ConnectionOptionsBase)psqlConnectionString).GetConnectionString(false), null, System.Data.KeyRestrictionBehavior.AllowOnly);
        }

        /// <summary>
        /// Marked obsolete as an error, so calls fail to compile; PermissionState.None gives the
        /// same starting state.
        /// </summary>
        [Obsolete("PsqlPermission() constructor has been deprecated. Use PsqlPermission(PermissionState.None) constructor instead.", true)]
        public PsqlPermission()
            : base(PermissionState.None)
        {
        }

        public PsqlPermission(PermissionState state)
            : base(state)
        {
        }

        public override IPermission Copy()
        {
            return new PsqlPermission(this);
        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor |
        AttributeTargets.Method | AttributeTargets.Struct |
        AttributeTargets.Assembly)]
    public sealed class PsqlPermissionAttribute : DBDataPermissionAttribute
    {
        internal const string footprint = "$Revision$";

        public PsqlPermissionAttribute(SecurityAction action)
            : base(action)
        {
        }

        public override IPermission CreatePermission()
        {
            return new PsqlPermission(this);
        }
    }
}
