namespace MiviTra.Common.Entity
{
   internal sealed partial class CompositeNode
   {
      /// <summary>
      /// Adds a fragment: a string or a nested node. Null adds nothing.
      /// </summary>
      internal void c(object frag)
      {
         if (null != frag) Fragments.Add(frag);
      }

      internal void Append(object frag)
      {
         c(frag);
      }

      /// <summary>
      /// Adds a line break.
      /// </summary>
      internal void e()
      {
         Fragments.Add("\r\n");
      }
   }
}
