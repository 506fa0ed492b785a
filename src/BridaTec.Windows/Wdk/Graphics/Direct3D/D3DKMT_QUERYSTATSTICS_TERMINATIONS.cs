/*
 * Holds four termination counters, split into shared and non-shared pairs for the terminated and
 * destroyed cases; field order must match the native layout.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_TERMINATIONS
{
	internal D3DKMT_QUERYSTATISTICS_COUNTER TerminatedShared;

	internal D3DKMT_QUERYSTATISTICS_COUNTER TerminatedNonShared;

	internal D3DKMT_QUERYSTATISTICS_COUNTER DestroyedShared;

	internal D3DKMT_QUERYSTATISTICS_COUNTER DestroyedNonShared;
}
