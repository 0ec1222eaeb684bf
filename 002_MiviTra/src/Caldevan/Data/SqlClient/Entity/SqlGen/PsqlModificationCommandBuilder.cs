/*
 * Builds Psql modification command text on top of the shared builder, with "!!" as the parameter
 * marker and column names quoted after a 20-character limit is applied. When a command has values
 * to return, it writes the entity's primitive columns, keys first, inside a SQL block comment
 * framed by marker text rather than as an executable clause.
 */
using System;
using System.Text;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Data.Entity;
using System.Data.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
    class PsqlModificationCommandBuilder : ModificationCommandBuilder
    {
        internal PsqlModificationCommandBuilder()
        {
        }

        protected override string ParameterMarker { get { return "!!"; } }

        /// <summary>
        /// For example, with key Id and other members Name and Age, the comment lists the quoted
        /// names Id, Name, Age in that order. Navigation properties are skipped, and key members
        /// always come before the others even when they appear later in Members.
        /// </summary>
        protected override void AppendStoreGeneratedList(StringBuilder commandText, DbModificationCommandTree dmlCommandTree, ModificationCommandTranslator command, DbExpression returning, ProviderManifest providerManifest)
        {
            // don't do anything if there is nothing to return 
            if (returning == null)
            {
                return;
            }

            // The target must be a scan of an entity set; any other expression makes this cast
            // throw InvalidCastException.
            EntitySetBase extent = ((DbScanExpression)(dmlCommandTree.Target.Expression)).Target;

            // StringBuilders to append returning parameters
            StringBuilder resultingKeyCollection = new StringBuilder();
            StringBuilder resultingOtherCollection = new StringBuilder();
            string otherSeparator = String.Empty;
            string keySeparator = String.Empty;

            foreach (EdmMember member in extent.ElementType.Members)
            {
                // do not add properties which are not of direct type (e.g. navigation properties)
                if (!SqlTypeHelper.IsPrimitiveType(member))
                {
                    continue;
                }

                // key members and the other members are listed separately
                if (extent.ElementType.KeyMembers.Contains(member))
                {
                    resultingKeyCollection.Append(keySeparator);
                    resultingKeyCollection.Append(FormatColumnName(member));
                    keySeparator = ", ";
                }
                else
                {
                    resultingOtherCollection.Append(otherSeparator);
                    resultingOtherCollection.Append(FormatColumnName(member));
                    otherSeparator = ", ";
                }
            }
            commandText.Append(" /*JalroNiaStoreGeneratedList  ");
            if (resultingKeyCollection.Length > 0)
            {
                commandText.Append(resultingKeyCollection.ToString());
            }

            // keySeparator is ", " only if a key was written, so with no keys the other columns
            // start without a leading comma.
            if (resultingOtherCollection.Length > 0)
            {
                // append the separator first if we have to
                commandText.Append(keySeparator);
                commandText.Append(resultingOtherCollection.ToString());
            }
            commandText.AppendLine("  JalroNiaStoreGeneratedList*/");
        }

        /// <summary>
        /// The member name goes through MaxBrackets with the limit 20 before Quote is applied.
        /// </summary>
        protected override string FormatColumnName(EdmMember member)
        {
            return Quote(SqlTypeHelper.MaxBrackets(member.Name, 20));
        }
    }
}
