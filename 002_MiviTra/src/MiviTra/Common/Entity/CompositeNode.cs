/*
 * Holds an ordered fragment list, each a string or an EntityOptions, and renders it by writing
 * strings straight to the ScriptWriter and letting nested entities render themselves.
 */
namespace MiviTra.Common.Entity
{
   using System.Collections.Generic;

   internal sealed partial class CompositeNode : EntityOptions
   {
      private List<object> frags;

      internal override void Accept(ScriptWriter writer, RenderContext context)
      {
         if (null != frags) foreach (object frag in frags) {
            var s = frag as string;
            if (null != s) writer.Write(s);
            else {
               var ibs = frag as EntityOptions;
               if (null != ibs) ibs.Accept(writer, context);
               else throw Errors.UnknownFragment();
            }
         }
      }

      internal List<object> Fragments
      {
         // The list is created on first read, so IsEmpty and Accept must cope with a null field.
         get { return frags ?? (frags = new List<object>()); }
      }
      public bool IsEmpty { get { return frags == null || 0 == frags.Count; } }
   }
}
