using System.Runtime.CompilerServices;

// The tests drive frmSettings in-process and point it at their own install folder.
[assembly: InternalsVisibleTo("Security.Tests")]
