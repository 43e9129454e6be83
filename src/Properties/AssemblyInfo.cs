using System.Reflection;
using System.Runtime.CompilerServices;

// The version shows in the main window's title (major.build) and is what the update check compares.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("Periscope.Tests")]
