/*
 * Groups eight paging-transfer byte totals; every field is ulong, so the struct spans 64 bytes
 * with no padding and each field's offset is eight times its position.
 */
namespace Windows.Wdk.Graphics.Direct3D;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct D3DKMT_QUERYSTATSTICS_PAGING_TRANSFER
{
	internal ulong BytesFilled;

	internal ulong BytesDiscarded;

	internal ulong BytesMappedIntoAperture;

	internal ulong BytesUnmappedFromAperture;

	internal ulong BytesTransferredFromMdlToMemory;

	internal ulong BytesTransferredFromMemoryToMdl;

	internal ulong BytesTransferredFromApertureToMemory;

	internal ulong BytesTransferredFromMemoryToAperture;
}
