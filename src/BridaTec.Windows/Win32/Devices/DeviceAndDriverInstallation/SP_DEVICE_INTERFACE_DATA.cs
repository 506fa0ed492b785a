/*
 * Describes one device interface; cbSize must hold the struct size, which differs between 32-bit
 * and 64-bit processes because Reserved is nuint.
 */
using System.Runtime.InteropServices;

namespace Windows.Win32.Devices.DeviceAndDriverInstallation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal struct SP_DEVICE_INTERFACE_DATA
{
	internal uint cbSize;

	internal global::System.Guid InterfaceClassGuid;

	internal uint Flags;

	internal nuint Reserved;
}
