using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Windows.Wdk.Graphics.Direct3D;

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_ADAPTER_PERFDATA {
    public uint PhysicalAdapterIndex;
    public ulong MemoryFrequency;
    public ulong MaxMemoryFrequency;
    public ulong MaxMemoryFrequencyOC;
    public ulong MemoryBandwidth;
    public ulong PCIEBandwidth;
    public uint FanRPM;
    public uint Power;
    public uint Temperature;
    public byte PowerStateOverride;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_ADAPTER_PERFDATACAPS {
    public uint PhysicalAdapterIndex;
    public ulong MaxMemoryBandwidth;
    public ulong MaxPCIEBandwidth;
    public uint MaxFanRPM;
    public uint TemperatureMax;
    public uint TemperatureWarning;
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum D3DKMT_CLIENTHINT : int {
    D3DKMT_CLIENTHINT_UNKNOWN = 0,
    D3DKMT_CLIENTHINT_OPENGL = 1,
    D3DKMT_CLIENTHINT_CDD = 2,
    D3DKMT_CLIENTHINT_OPENCL = 3,
    D3DKMT_CLIENTHINT_VULKAN = 4,
    D3DKMT_CLIENTHINT_CUDA = 5,
    D3DKMT_CLIENTHINT_RESERVED = 6,
    D3DKMT_CLIENTHINT_DX7 = 7,
    D3DKMT_CLIENTHINT_DX8 = 8,
    D3DKMT_CLIENTHINT_DX9 = 9,
    D3DKMT_CLIENTHINT_DX10 = 10,
    D3DKMT_CLIENTHINT_DX11 = 11,
    D3DKMT_CLIENTHINT_DX12 = 12,
    D3DKMT_CLIENTHINT_9ON12 = 13,
    D3DKMT_CLIENTHINT_11ON12 = 14,
    D3DKMT_CLIENTHINT_MFT_ENCODE = 15,
    D3DKMT_CLIENTHINT_GLON12 = 16,
    D3DKMT_CLIENTHINT_CLON12 = 17,
    D3DKMT_CLIENTHINT_DML_TENSORFLOW = 18,
    D3DKMT_CLIENTHINT_ONEAPI_LEVEL0 = 19,
    D3DKMT_CLIENTHINT_DML_PYTORCH = 20,
    D3DKMT_CLIENTHINT_MAX = 21,
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_CLOSEADAPTER {
    public uint hAdapter;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_GPUVERSION {
    public uint PhysicalAdapterIndex;
    public __char_32 BiosVersion;
    public __char_32 GpuArchitecture;
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum D3DKMT_MEMORY_SEGMENT_GROUP : int {
    D3DKMT_MEMORY_SEGMENT_GROUP_LOCAL = 0,
    D3DKMT_MEMORY_SEGMENT_GROUP_NON_LOCAL = 1,
}

[StructLayout(LayoutKind.Sequential, Pack = 1), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_NODEMETADATA {
    public uint NodeOrdinalAndAdapterIndex;
    public DXGK_NODEMETADATA NodeData;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_NODE_PERFDATA {
    public uint NodeOrdinal;
    public uint PhysicalAdapterIndex;
    public ulong Frequency;
    public ulong MaxFrequency;
    public ulong MaxFrequencyOC;
    public uint Voltage;
    public uint VoltageMax;
    public uint VoltageMaxOC;
    public ulong MaxTransitionLatency;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_OPENADAPTERFROMDEVICENAME {
    public Windows.Win32.Foundation.PCWSTR pDeviceName;
    public uint hAdapter;
    public Windows.Win32.Foundation.LUID AdapterLuid;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal unsafe partial struct D3DKMT_QUERYADAPTERINFO {
    public uint hAdapter;
    public KMTQUERYADAPTERINFOTYPE Type;
    public void* pPrivateDriverData;
    public uint PrivateDriverDataSize;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS {
    public D3DKMT_QUERYSTATISTICS_TYPE Type;
    public Windows.Win32.Foundation.LUID AdapterLuid;
    public Windows.Win32.Foundation.HANDLE hProcess;
    public D3DKMT_QUERYSTATISTICS_RESULT QueryResult;
    public _Anonymous_e__Union Anonymous;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT QuerySegment => ref this.Anonymous.QuerySegment;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT QueryProcessSegment => ref this.Anonymous.QueryProcessSegment;

    [UnscopedRef]
    public ref D3DKMT_MEMORY_SEGMENT_GROUP QueryProcessSegmentGroup => ref this.Anonymous.QueryProcessSegmentGroup;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_NODE QueryNode => ref this.Anonymous.QueryNode;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_NODE QueryProcessNode => ref this.Anonymous.QueryProcessNode;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_VIDPNSOURCE QueryVidPnSource => ref this.Anonymous.QueryVidPnSource;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_VIDPNSOURCE QueryProcessVidPnSource => ref this.Anonymous.QueryProcessVidPnSource;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_PHYSICAL_ADAPTER QueryPhysAdapter => ref this.Anonymous.QueryPhysAdapter;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_ADAPTER2 QueryAdapter2 => ref this.Anonymous.QueryAdapter2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT2 QuerySegment2 => ref this.Anonymous.QuerySegment2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_ADAPTER2 QueryProcessAdapter2 => ref this.Anonymous.QueryProcessAdapter2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT2 QueryProcessSegment2 => ref this.Anonymous.QueryProcessSegment2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_PROCESS_SEGMENT_GROUP2 QueryProcessSegmentGroup2 => ref this.Anonymous.QueryProcessSegmentGroup2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_USAGE QuerySegmentUsage => ref this.Anonymous.QuerySegmentUsage;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_GROUP_USAGE QuerySegmentGroupUsage => ref this.Anonymous.QuerySegmentGroupUsage;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_NODE2 QueryNode2 => ref this.Anonymous.QueryNode2;

    [UnscopedRef]
    public ref D3DKMT_QUERYSTATISTICS_QUERY_NODE2 QueryProcessNode2 => ref this.Anonymous.QueryProcessNode2;

    [StructLayout(LayoutKind.Explicit), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
    public partial struct _Anonymous_e__Union {
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT QuerySegment;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT QueryProcessSegment;
        [FieldOffset(0)]
        public D3DKMT_MEMORY_SEGMENT_GROUP QueryProcessSegmentGroup;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_NODE QueryNode;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_NODE QueryProcessNode;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_VIDPNSOURCE QueryVidPnSource;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_VIDPNSOURCE QueryProcessVidPnSource;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_PHYSICAL_ADAPTER QueryPhysAdapter;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_ADAPTER2 QueryAdapter2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT2 QuerySegment2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_ADAPTER2 QueryProcessAdapter2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT2 QueryProcessSegment2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_PROCESS_SEGMENT_GROUP2 QueryProcessSegmentGroup2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_USAGE QuerySegmentUsage;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_GROUP_USAGE QuerySegmentGroupUsage;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_NODE2 QueryNode2;
        [FieldOffset(0)]
        public D3DKMT_QUERYSTATISTICS_QUERY_NODE2 QueryProcessNode2;
    }
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION {
    public uint NbSegments;
    public uint NodeCount;
    public uint VidPnSourceCount;
    public uint VSyncEnabled;
    public uint TdrDetectedCount;
    public long ZeroLengthDmaBuffers;
    public ulong RestartedPeriod;
    public D3DKMT_QUERYSTATSTICS_REFERENCE_DMA_BUFFER ReferenceDmaBuffer;
    public D3DKMT_QUERYSTATSTICS_RENAMING Renaming;
    public D3DKMT_QUERYSTATSTICS_PREPRATION Preparation;
    public D3DKMT_QUERYSTATSTICS_PAGING_FAULT PagingFault;
    public D3DKMT_QUERYSTATSTICS_PAGING_TRANSFER PagingTransfer;
    public D3DKMT_QUERYSTATSTICS_SWIZZLING_RANGE SwizzlingRange;
    public D3DKMT_QUERYSTATSTICS_LOCKS Locks;
    public D3DKMT_QUERYSTATSTICS_ALLOCATIONS Allocations;
    public D3DKMT_QUERYSTATSTICS_TERMINATIONS Terminations;
    public D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION_FLAGS Flags;
    public __ulong_7 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_COMMITMENT_DATA {
    public ulong TotalBytesEvictedFromProcess;
    public __ulong_5 BytesBySegmentPreference;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_COUNTER {
    public uint Count;
    public ulong Bytes;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_DMA_BUFFER {
    public D3DKMT_QUERYSTATISTICS_COUNTER Size;
    public uint AllocationListBytes;
    public uint PatchLocationListBytes;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION {
    public uint PacketSubmited;
    public uint PacketCompleted;
    public uint PacketPreempted;
    public uint PacketFaulted;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_MEMORY {
    public ulong TotalBytesEvicted;
    public uint AllocsCommitted;
    public uint AllocsResident;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_MEMORY_USAGE {
    public ulong AllocatedBytes;
    public ulong FreeBytes;
    public ulong ZeroBytes;
    public ulong ModifiedBytes;
    public ulong StandbyBytes;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_NODE_INFORMATION {
    public D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION GlobalInformation;
    public D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION SystemInformation;
    public D3DKMT_NODE_PERFDATA NodePerfData;
    public __uint_3 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PACKET_INFORMATION {
    public __D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION_8 QueuePacket;
    public __D3DKMT_QUERYSTATISTICS_DMA_PACKET_TYPE_INFORMATION_4 DmaPacket;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PHYSICAL_ADAPTER_INFORMATION {
    public D3DKMT_ADAPTER_PERFDATA AdapterPerfData;
    public D3DKMT_ADAPTER_PERFDATACAPS AdapterPerfDataCaps;
    public D3DKMT_GPUVERSION GpuVersion;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_POLICY {
    public __ulong_5 PreferApertureForRead;
    public __ulong_5 PreferAperture;
    public ulong MemResetOnPaging;
    public ulong RemovePagesFromWorkingSetOnPaging;
    public ulong MigrationEnabled;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PREEMPTION_INFORMATION {
    public __uint_16 PreemptionCounter;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER_INFORMATION {
    public uint NbSegments;
    public uint NodeCount;
    public uint VidPnSourceCount;
    public uint VirtualMemoryUsage;
    public D3DKMT_QUERYSTATISTICS_DMA_BUFFER DmaBuffer;
    public D3DKMT_QUERYSTATISTICS_COMMITMENT_DATA CommitmentData;
    public D3DKMT_QUERYSTATISTICS_POLICY _Policy;
    public D3DKMT_QUERYSTATISTICS_PROCESS_INTERFERENCE_COUNTERS ProcessInterferenceCounters;
    public D3DKMT_CLIENTHINT ClientHint;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_INFORMATION {
    public uint NodeCount;
    public uint VidPnSourceCount;
    public D3DKMT_QUERYSTATISTICS_SYSTEM_MEMORY SystemMemory;
    public __ulong_7 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_INTERFERENCE_COUNTERS {
    public __ulong_9 InterferenceCount;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION {
    public long RunningTime;
    public uint ContextSwitch;
    public D3DKMT_QUERYSTATISTICS_PREEMPTION_INFORMATION PreemptionStatistics;
    public D3DKMT_QUERYSTATISTICS_PACKET_INFORMATION PacketStatistics;
    public __ulong_8 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP_INFORMATION {
    public ulong Budget;
    public ulong Requested;
    public ulong Usage;
    public __ulong_5 Demoted;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_INFORMATION {
    public ulong BytesCommitted;
    public ulong MaximumWorkingSet;
    public ulong MinimumWorkingSet;
    public uint NbReferencedAllocationEvictedInPeriod;
    public uint Padding;
    public D3DKMT_QUERYSTATISTICS_VIDEO_MEMORY VideoMemory;
    public D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_POLICY _Policy;
    public __ulong_8 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_POLICY {
    public ulong UseMRU;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION {
    public uint Frame;
    public uint CancelledFrame;
    public uint QueuedPresent;
    public uint Padding;
    public ulong IsVSyncEnabled;
    public ulong VSyncOnTotalTimeMs;
    public ulong VSyncOffKeepPhaseTotalTimeMs;
    public ulong VSyncOffNoPhaseTotalTimeMs;
    public __ulong_4 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_ADAPTER2 {
    public ushort PhysicalAdapterIndex;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_NODE {
    public uint NodeId;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_NODE2 {
    public ushort PhysicalAdapterIndex;
    public ushort NodeOrdinal;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_PHYSICAL_ADAPTER {
    public uint PhysicalAdapterIndex;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_PROCESS_SEGMENT_GROUP2 {
    public ushort PhysicalAdapterIndex;
    public ushort SegmentGroup;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT {
    public uint SegmentId;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT2 {
    public ushort PhysicalAdapterIndex;
    public ushort SegmentId;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_GROUP_USAGE {
    public ushort PhysicalAdapterIndex;
    public ushort SegmentGroup;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_SEGMENT_USAGE {
    public ushort PhysicalAdapterIndex;
    public ushort SegmentId;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUERY_VIDPNSOURCE {
    public uint VidPnSourceId;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_QUEUE_PACKET_TYPE_INFORMATION {
    public uint PacketSubmited;
    public uint PacketCompleted;
}

[StructLayout(LayoutKind.Explicit), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_RESULT {
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_ADAPTER_INFORMATION AdapterInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PHYSICAL_ADAPTER_INFORMATION PhysAdapterInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_SEGMENT_INFORMATION SegmentInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_NODE_INFORMATION NodeInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_VIDPNSOURCE_INFORMATION VidPnSourceInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_INFORMATION ProcessInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER_INFORMATION ProcessAdapterInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_INFORMATION ProcessSegmentInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_NODE_INFORMATION ProcessNodeInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION ProcessVidPnSourceInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP_INFORMATION ProcessSegmentGroupInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_MEMORY_USAGE SegmentUsageInformation;
    [FieldOffset(0)]
    public D3DKMT_QUERYSTATISTICS_MEMORY_USAGE SegmentGroupUsageInformation;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_SYSTEM_MEMORY {
    public ulong BytesAllocated;
    public ulong BytesReserved;
    public uint SmallAllocationBlocks;
    public uint LargeAllocationBlocks;
    public ulong WriteCombinedBytesAllocated;
    public ulong WriteCombinedBytesReserved;
    public ulong CachedBytesAllocated;
    public ulong CachedBytesReserved;
    public ulong SectionBytesAllocated;
    public ulong SectionBytesReserved;
    public ulong BytesZeroed;
}

[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum D3DKMT_QUERYSTATISTICS_TYPE : int {
    D3DKMT_QUERYSTATISTICS_ADAPTER = 0,
    D3DKMT_QUERYSTATISTICS_PROCESS = 1,
    D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER = 2,
    D3DKMT_QUERYSTATISTICS_SEGMENT = 3,
    D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT = 4,
    D3DKMT_QUERYSTATISTICS_NODE = 5,
    D3DKMT_QUERYSTATISTICS_PROCESS_NODE = 6,
    D3DKMT_QUERYSTATISTICS_VIDPNSOURCE = 7,
    D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE = 8,
    D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP = 9,
    D3DKMT_QUERYSTATISTICS_PHYSICAL_ADAPTER = 10,
    D3DKMT_QUERYSTATISTICS_ADAPTER2 = 11,
    D3DKMT_QUERYSTATISTICS_SEGMENT2 = 12,
    D3DKMT_QUERYSTATISTICS_PROCESS_ADAPTER2 = 13,
    D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT2 = 14,
    D3DKMT_QUERYSTATISTICS_PROCESS_SEGMENT_GROUP2 = 15,
    D3DKMT_QUERYSTATISTICS_SEGMENT_USAGE = 16,
    D3DKMT_QUERYSTATISTICS_SEGMENT_GROUP_USAGE = 17,
    D3DKMT_QUERYSTATISTICS_NODE2 = 18,
    D3DKMT_QUERYSTATISTICS_PROCESS_NODE2 = 19,
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_VIDEO_MEMORY {
    public uint AllocsCommitted;
    public __D3DKMT_QUERYSTATISTICS_COUNTER_5 AllocsResidentInP;
    public D3DKMT_QUERYSTATISTICS_COUNTER AllocsResidentInNonPreferred;
    public ulong TotalBytesEvictedDueToPreparation;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATISTICS_VIDPNSOURCE_INFORMATION {
    public D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION GlobalInformation;
    public D3DKMT_QUERYSTATISTICS_PROCESS_VIDPNSOURCE_INFORMATION SystemInformation;
    public __ulong_8 Reserved;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATSTICS_ALLOCATIONS {
    public D3DKMT_QUERYSTATISTICS_COUNTER Created;
    public D3DKMT_QUERYSTATISTICS_COUNTER Destroyed;
    public D3DKMT_QUERYSTATISTICS_COUNTER Opened;
    public D3DKMT_QUERYSTATISTICS_COUNTER Closed;
    public D3DKMT_QUERYSTATISTICS_COUNTER MigratedSuccess;
    public D3DKMT_QUERYSTATISTICS_COUNTER MigratedFail;
    public D3DKMT_QUERYSTATISTICS_COUNTER MigratedAbandoned;
}

[StructLayout(LayoutKind.Sequential), GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal partial struct D3DKMT_QUERYSTATSTICS_LOCKS {
    public uint NbLocks;
    public uint NbLocksWaitFlag;
    public uint NbLocksDiscardFlag;
    public uint NbLocksNoOverwrite;
    public uint NbLocksNoReadSync;
    public uint NbLocksLinearization;
    public uint NbComplexLocks;
}
