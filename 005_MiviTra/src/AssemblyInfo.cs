using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("P.Data.NET Common Components")]
[assembly: AssemblyProduct("P.Data.NET Common Components")]
[assembly: AssemblyCompany("Caldevan")]
[assembly: AssemblyDescription("Shared common classes used by Caldevan P.Data.NET providers.")]

[assembly: ComVisible(false)]
[assembly: AssemblyVersion("4.2.0.0")]
