using System.Reflection;
using System.Security.Permissions;

[assembly: AssemblyDescription("VeltaLia")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("7.0.1000.34")]
[assembly: AssemblyFileVersion("7.0.1000.34")]
