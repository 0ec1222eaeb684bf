using System.Data.Metadata.Edm;

namespace MiviTra.Common.Entity
{
    /// <summary>
    /// A name in the generated SQL (an extent alias or a column). Alias is the name written; it
    /// starts as Name and is changed when two names would collide. IsResolved marks a column
    /// name that still has to be made unique when it is written.
    /// </summary>
    internal partial class SchemaNode
    {
        internal SchemaNode(string name, TypeUsage type)
        {
            this.name = name;
            this.alias = name;
            this.typeUsage = type;
        }

        internal override void Accept(ScriptWriter writer, RenderContext context)
        {
            if (IsResolved)
            {
                string newName;
                int i = context.AllColumnNames[Alias];
                do
                {
                    ++i;
                    newName = Name + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                } while (context.AllColumnNames.ContainsKey(newName));
                context.AllColumnNames[Alias] = i;
                IsResolved = false;
                Alias = newName;
                context.AllColumnNames[newName] = 0;
            }
            writer.Write(context.QuoteIdentifier(Alias));
        }
    }
}
