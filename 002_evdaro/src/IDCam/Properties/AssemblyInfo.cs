using System.Runtime.CompilerServices;

// The tests reach the internal classes of the program.
[assembly: InternalsVisibleTo("Tests")]
