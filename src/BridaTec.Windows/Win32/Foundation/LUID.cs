/*
 * Splits a 64-bit identifier; ((long)HighPart << 32) | LowPart rejoins it, so 1 and 2 give
 * 0x100000002.
 */
namespace Windows.Win32.Foundation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct LUID
{
	internal uint LowPart;

	internal int HighPart;
}
