/*
 * Provides trace output for this namespace through the LabLogBridge base. An Entity Framework
 * command tree is logged by calling its non-public instance Print method through reflection. The
 * printed text is written at Information level under the bridge's logger name and information
 * categories.
 */
using System.Diagnostics;
using System.Reflection;

namespace MiviTra.Common.Entity
{
    internal class CommandTreeTracer : MiviTra.Common.LabLogBridge
    {
        internal static void Write(string output)
        {
            MiviTra.Common.LabLogBridge.Write(output);
        }

        internal static void LogCommandTree(System.Data.Common.CommandTrees.DbCommandTree commandTree)
        {
            MiviTra.Common.LabLogBridge.Write(
                GetCommandTreePrint(commandTree), MiviTra.Common.LabLogBridge.loggerName, (int)System.Diagnostics.TraceEventType.Information,
                                    MiviTra.Common.LabLogBridge.informationCategories);
        }

        private static string GetCommandTreePrint(System.Data.Common.CommandTrees.DbCommandTree tree)
        {
            // InvokeMember looks up the non-public instance method named Print and calls it with
            // an empty argument array on this tree. The result is cast to string. If no such
            // method exists on the runtime type, reflection throws MissingMethodException rather
            // than returning null.
            return (string)tree.GetType().InvokeMember("Print", 
					System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.InvokeMethod,
					null, tree, new object[]{});
        }
    }
}
