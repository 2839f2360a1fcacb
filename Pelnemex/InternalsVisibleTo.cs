// The tests reach the record editor's screen layout, which is internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Pelnemex.Tests")]
