/*
 * Abstract base for options that render themselves through a ScriptWriter.
 */
namespace MiviTra.Common.Entity
{
    internal abstract class EntityOptions
    {
        internal abstract void Accept(ScriptWriter writer, RenderContext context);

        protected EntityOptions()
        {
        }
    }
}
