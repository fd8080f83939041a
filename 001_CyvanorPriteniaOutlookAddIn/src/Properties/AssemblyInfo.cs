using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Cyvanor Pritenia Outlook add-in")]
[assembly: AssemblyCompany("Cyvanor")]
[assembly: AssemblyProduct("Pritenia")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("8.1.6.0")]
[assembly: AssemblyFileVersion("8.1.6.0")]

// The entity model's classes are matched by their EDM attributes, not by name.
[assembly: System.Data.Objects.DataClasses.EdmSchemaAttribute()]

[assembly: InternalsVisibleTo("Cyvanor.Pritenia.Tests")]
[assembly: InternalsVisibleTo("OutlookHost")]
