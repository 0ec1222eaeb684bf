/*
 * Declares the provider's code-access permission, built on DBDataPermission, and the attribute
 * that creates it for declarative security. The same file holds StatementCacheKey, an internal
 * record of command text, command type, behavior and parsed statement. Its Matches method decides
 * whether a request can reuse that entry.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Permissions;
namespace Caldevan.Data.SqlClient {
        [Serializable]
        public sealed class PsqlPermission : DBDataPermission{
            internal const String footprint = "$Revision$";
            /// <summary>
            /// Copy uses this constructor so the new permission starts from this one's state
            /// through the base class.
            /// </summary>
            private PsqlPermission(PsqlPermission ba) : base(ba){
            }
            internal PsqlPermission(PsqlPermissionAttribute ba) : base(ba){
            }
            /// <summary>
            /// Starts with no access, then allows only the connection string returned by
            /// GetDefaultName(false). AllowOnly with null restrictions permits that exact string
            /// and no added keywords.
            /// </summary>
            internal PsqlPermission(PsqlConnectionOptions ba) : base(PermissionState.None) {
                this.Add (ba.GetDefaultName(false), null, KeyRestrictionBehavior.AllowOnly);
            }
            /// <summary>
            /// Passing true makes any call to this constructor a compile-time error, so callers
            /// must choose a PermissionState explicitly.
            /// </summary>
            [Obsolete("PsqlPermission() constructor has been deprecated. Use PsqlPermission(PermissionState.None) constructor instead.", true)]
            public PsqlPermission() : base(PermissionState.None){
            }
            public PsqlPermission(PermissionState state) : base(state){
            }
            public override System.Security.IPermission Copy() {
                return new PsqlPermission(this);
            }
        } // class

        [Serializable, AttributeUsage(AttributeTargets.Assembly|AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Constructor|AttributeTargets.Method)]
        public sealed class PsqlPermissionAttribute : DBDataPermissionAttribute{
            internal const String footprint = "$Revision$";

            public PsqlPermissionAttribute(SecurityAction action) : base(action){
            }

            public override System.Security.IPermission CreatePermission() {
                return new PsqlPermission(this);
            }
        } // class

        internal class StatementCacheKey {
            String commandText;
            CommandType commandType;
            CommandBehavior behavior;
            String sourceText;
            MiviTra.Parser.SqlStatement statement;

            internal String CommandText {
                get { return commandText; }
                set { commandText = value; }
            }

            internal CommandType CommandType {
                get { return commandType; }
                set { commandType = value; }
            }

            internal CommandBehavior Behavior {
                get { return behavior; }
                set { behavior = value; }
            }

            internal MiviTra.Parser.SqlStatement Statement {
                get { return statement; }
                set { statement = value; }
            }

            /// <summary>
            /// Only the text and the command type are compared; Behavior and Statement play no
            /// part. The text comparison is ordinal, so it is case-sensitive: "select 1" does not
            /// match "SELECT 1", even with the same CommandType.
            /// </summary>
            internal bool Matches(String pvi_String, CommandType pvi_CommandType)
            {
                if ( !string.Equals(commandText, pvi_String, StringComparison.Ordinal) || pvi_CommandType != commandType) {
                    return false;
                }
                return true;
            }
        } // class
}
