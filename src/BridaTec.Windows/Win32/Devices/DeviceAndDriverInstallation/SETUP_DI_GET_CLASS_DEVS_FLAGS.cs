/*
 * Option bits combined with |; for example, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE gives 0x12.
 */
namespace Windows.Win32.Devices.DeviceAndDriverInstallation;

[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.333+1404ffd3a1.RR")]
internal enum SETUP_DI_GET_CLASS_DEVS_FLAGS : uint
{
	DIGCF_DEFAULT = 0x00000001,

	DIGCF_PRESENT = 0x00000002,

	DIGCF_ALLCLASSES = 0x00000004,

	DIGCF_PROFILE = 0x00000008,

	DIGCF_DEVICEINTERFACE = 0x00000010,

	/// <summary>
	/// Shares 0x10 with DIGCF_DEVICEINTERFACE, so ToString on that value may print either name.
	/// </summary>
	DIGCF_INTERFACEDEVICE = 0x00000010,
}
