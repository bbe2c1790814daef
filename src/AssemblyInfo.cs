using System.Reflection;

[assembly: AssemblyVersion("4.73.0.0")]
