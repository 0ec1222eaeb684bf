/*
 * Translates modification command trees through the shared base translator, with "!!" as the
 * parameter marker.
 */
using System.Text;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Data.Entity;
using System.Data.Common;
using System.Diagnostics.Contracts;
using MiviTra.Common;
using MiviTra.Common.Entity;

namespace Caldevan.Data.SqlClient.Entity.SqlGen
{
    class PsqlModificationCommand : ModificationCommandTranslator
    {
        internal PsqlModificationCommand(RenderContext context, StringBuilder commandText, DbModificationCommandTree dmlCommandTree, bool insertIdentity, ProviderManifest providerManifest)
            : base(context, commandText, dmlCommandTree, insertIdentity, providerManifest)
        {
        }

        /// <summary>
        /// PsqlModificationCommandBuilder returns the same "!!" marker, so the translator and the
        /// builder write parameters with one marker.
        /// </summary>
        protected override string ParameterMarker { get { return "!!"; } }
    }
}
