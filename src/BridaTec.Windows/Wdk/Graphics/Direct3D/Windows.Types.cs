using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Windows.Wdk.Graphics.Direct3D;

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum DXGK_ENGINE_TYPE : int {
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum KMTQUERYADAPTERINFOTYPE : int {
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct DXGK_NODEMETADATA_FLAGS {
    public uint Value;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION_FLAGS {
    public uint Value;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_SEGMENT_INFORMATION {
}

[InlineArray(32), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __char_32 {
    public char _0;
}

[InlineArray(3), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __uint_3 {
    public uint _0;
}

[InlineArray(16), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __uint_16 {
    public uint _0;
}

[InlineArray(4), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __ulong_4 {
    public ulong _0;
}

[InlineArray(5), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __ulong_5 {
    public ulong _0;
}

[InlineArray(7), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __ulong_7 {
    public ulong _0;
}

[InlineArray(8), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __ulong_8 {
    public ulong _0;
}

[InlineArray(9), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __ulong_9 {
    public ulong _0;
}

[InlineArray(5), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __D3DKMT_QUERYSTATISTICS_COUNTER_5 {
    public D3DKMT_QUERYSTATISTICS_COUNTER _0;
}

[InlineArray(4), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION_4 {
    public D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION _0;
}

[InlineArray(8), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct __D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION_8 {
    public D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION _0;
}
