/*
 * Holds renaming statistics as nine uint fields in sequential order, 36 bytes in all; the last
 * five count failures, each under its own cause.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_RENAMING
{
	internal uint NbAllocationsRenamed;

	internal uint NbAllocationsShrinked;

	internal uint NbRenamedBuffer;

	internal uint MaxRenamingListLength;

	internal uint NbFailuresDueToRenamingLimit;

	internal uint NbFailuresDueToCreateAllocation;

	internal uint NbFailuresDueToOpenAllocation;

	internal uint NbFailuresDueToLowResource;

	internal uint NbFailuresDueToNonRetiredLimit;
}
