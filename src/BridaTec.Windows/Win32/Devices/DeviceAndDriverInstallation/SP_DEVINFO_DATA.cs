/*
 * Describes one device information element; as with SP_DEVICE_INTERFACE_DATA, cbSize must be set
 * from the runtime size because Reserved is pointer-sized.
 */
using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.DeviceAndDriverInstallation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct SP_DEVINFO_DATA
{
	internal uint cbSize;

	internal global::System.Guid ClassGuid;

	internal uint DevInst;

	internal nuint Reserved;
}
