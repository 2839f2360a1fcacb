[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Pelnemex.Tests")]
