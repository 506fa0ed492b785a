/*
 * Declares the Win32 constants and P/Invoke entry points MainWindow needs for system-wide hotkeys,
 * a notification-area icon with balloon tips, click-through window styles, and reading the process
 * token, processor layout and memory status.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Hotkey ids for RegisterHotKey. An application's ids must lie between 0x0000 and 0xBFFF, and
    /// the two must differ so that WM_HOTKEY's wParam tells them apart.
    /// </summary>
    private const int CompactHotkeyId = 0xB001;
    private const int OverlayHotkeyId = 0xB002;
    /// <summary>
    /// Added to a hotkey's modifiers so that holding the keys down does not send repeated WM_HOTKEY
    /// messages.
    /// </summary>
    private const uint MOD_NOREPEAT = 0x4000;
    private const int WM_HOTKEY = 0x0312;
    /// <summary>
    /// The tray icon sends this message back to the window. 0x8001 sits just above WM_APP (0x8000),
    /// so it clashes with no system message, and the mouse message that caused it, such as
    /// WM_LBUTTONDBLCLK or WM_RBUTTONUP, arrives in lParam.
    /// </summary>
    private const int WM_TRAY = 0x8001;
    private const int WM_LBUTTONDBLCLK = 0x0203;
    private const int WM_RBUTTONUP = 0x0205;
    private const uint NIM_ADD = 0;
    private const uint NIM_MODIFY = 1;
    private const uint NIM_DELETE = 2;
    private const uint NIF_MESSAGE = 1;
    private const uint NIF_ICON = 2;
    private const uint NIF_TIP = 4;
    /// <summary>
    /// With NIF_INFO set, Shell_NotifyIcon shows a balloon, and NIIF_INFO or NIIF_WARNING picks its
    /// icon.
    /// </summary>
    private const uint NIF_INFO = 0x10;
    private const uint NIIF_INFO = 1;
    private const uint NIIF_WARNING = 2;
    private const uint IMAGE_ICON = 1;
    private const int IDI_APPLICATION = 32512;
    private const int GWL_EXSTYLE = -20;
    /// <summary>
    /// Set in the GWL_EXSTYLE value, this lets mouse input pass through the window to whatever lies
    /// below it.
    /// </summary>
    private const long WS_EX_TRANSPARENT = 0x20;

    /// <summary>
    /// SetLastError lets a caller read the failure reason from Marshal.GetLastWin32Error, for
    /// example a key combination that another program has already registered.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIcon(uint dwMessage, ref NOTIFYICONDATA lpData);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadImage(IntPtr hInst, string name, uint type, int cx, int cy, uint fuLoad);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// 32-bit user32.dll exports only GetWindowLong and SetWindowLong, not the Ptr forms, so both
    /// variants are declared and a caller has to choose by IntPtr.Size.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern IntPtr GetWindowLongPtr32(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
    private static extern IntPtr GetWindowLongPtr64(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern IntPtr SetWindowLongPtr32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
    private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

    /// <summary>
    /// Both name buffers may be null with zero lengths. The call then fails and writes the needed
    /// sizes, in characters, into the two ref lengths.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool LookupAccountSid(string? systemName, IntPtr sid, StringBuilder? name, ref uint nameLength, StringBuilder? domainName, ref uint domainLength, out int use);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetLogicalProcessorInformation(IntPtr buffer, ref uint returnLength);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatusEx buffer);
}
