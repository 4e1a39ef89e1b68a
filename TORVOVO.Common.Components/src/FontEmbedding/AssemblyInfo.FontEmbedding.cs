using System.Runtime.CompilerServices;

// The font subsetter is internal; its tests reach it from the test assembly.
[assembly: InternalsVisibleTo("CommonComponents.Tests")]
