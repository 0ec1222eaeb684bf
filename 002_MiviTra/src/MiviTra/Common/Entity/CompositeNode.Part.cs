namespace MiviTra.Common.Entity
{
   internal sealed partial class CompositeNode
   {
      /// <summary>
      /// Adds a fragment: a string or a nested node. Null adds nothing.
      /// </summary>
      internal void Append(object frag)
      {
         if (null != frag) Fragments.Add(frag);
      }

      /// <summary>
      /// Adds a line break.
      /// </summary>
      internal void AppendLine()
      {
         Fragments.Add("\r\n");
      }
   }
}
