/*
 * Holds preparation statistics: four uint fields fill the first 16 bytes, followed by one counter
 * whose offset depends on that prefix.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_PREPRATION
{
	internal uint BroadcastStall;

	internal uint NbDMAPrepared;

	internal uint NbDMAPreparedLongPath;

	internal uint ImmediateHighestPreparationPass;

	internal D3DKMT_QUERYSTATISTICS_COUNTER AllocationsTrimmed;
}
