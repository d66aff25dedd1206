using System.Reflection;
using System.Runtime.CompilerServices;

// The tests drive the program's internal classes (ProductManager) as the program does.
[assembly: InternalsVisibleTo("Comrade.Tests")]

// This build is Versioning.VER_UNIQUEID 1000, version 1.0.0 (the update service names 1001 "Comrade 1.0.1").
[assembly: AssemblyVersion("1.0.0.1000")]
