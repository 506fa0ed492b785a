/*
 * Holds DMA buffer reference statistics as fourteen uint fields in sequential order, 56 bytes with
 * no padding, so each field's offset is four times its zero-based position.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_REFERENCE_DMA_BUFFER
{
	internal uint NbCall;

	internal uint NbAllocationsReferenced;

	/// <summary>
	/// For example, this third field sits at offset 8, after NbCall and NbAllocationsReferenced.
	/// </summary>
	internal uint MaxNbAllocationsReferenced;

	internal uint NbNULLReference;

	internal uint NbWriteReference;

	internal uint NbRenamedAllocationsReferenced;

	internal uint NbIterationSearchingRenamedAllocation;

	internal uint NbLockedAllocationReferenced;

	internal uint NbAllocationWithValidPrepatchingInfoReferenced;

	internal uint NbAllocationWithInvalidPrepatchingInfoReferenced;

	internal uint NbDMABufferSuccessfullyPrePatched;

	internal uint NbPrimariesReferencesOverflow;

	internal uint NbAllocationWithNonPreferredResources;

	internal uint NbAllocationInsertedInMigrationTable;
}
