// Written for the build: the tests run the channel steps that PrintChannel builds, some of which
// (ApplyControlVariablesStep) are internal to this part.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SolriVia.Tests")]
