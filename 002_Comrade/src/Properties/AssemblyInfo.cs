using System.Runtime.CompilerServices;

// The tests drive the program's internal classes (ProductManager) as the program does.
[assembly: InternalsVisibleTo("Comrade.Tests")]
