using System.Runtime.CompilerServices;

// The test project reaches the internal data-group classes (DataGroup13/14/33/34, SecurityObjectDocument).
[assembly: InternalsVisibleTo("UaidReader.Tests")]
