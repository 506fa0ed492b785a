/*
 * Options for a device interface list query, with zero as the present-only default.
 */
namespace Windows.Win32.Devices.DeviceAndDriverInstallation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum CM_GET_DEVICE_INTERFACE_LIST_FLAGS : uint
{
	CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000,

	CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 0x00000001,

	/// <summary>
	/// Equals ALL_DEVICES and serves as a mask: 0x3 &amp; BITS yields 0x1.
	/// </summary>
	CM_GET_DEVICE_INTERFACE_LIST_BITS = 0x00000001,
}
