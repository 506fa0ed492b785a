/*
 * Pairs acquired and released range counts as two uint fields, 8 bytes in all.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_SWIZZLING_RANGE
{
	internal uint NbRangesAcquired;

	internal uint NbRangesReleased;
}
