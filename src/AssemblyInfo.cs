using System.Reflection;

[assembly: AssemblyVersion("4.73.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GeoBase.Tests")]
