using System.CodeDom.Compiler;

namespace Windows.Win32.Foundation;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal readonly partial struct BOOLEAN {
    internal readonly byte Value;
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal readonly partial struct HANDLE {
    internal readonly nint Value;
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal unsafe readonly partial struct PCWSTR {
    internal readonly char* Value;
}
