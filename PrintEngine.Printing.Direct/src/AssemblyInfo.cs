// Written for the build: lets the printing tests reach the internal printer-language encoders.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Printing.Tests")]
