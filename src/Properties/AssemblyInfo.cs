using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// .NET CF marshals every string and char[] as UTF-16, as these DllImports expect
[module: DefaultCharSet(CharSet.Unicode)]

[assembly: InternalsVisibleTo("WinCE.Common.Tests")]
