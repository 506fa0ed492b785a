using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// The last snapshot received. ProbeConfiguredRamClockAsync and ApplyProfile redraw or re-check
    /// alerts from it, and both skip that step while it is null.
    /// </summary>
    private SensorSnapshot? _latestSensorSnapshot;
    private DispatcherTimer _sensorTimer;
    private DispatcherTimer _processTimer;
    private bool _refreshing;
    private ICollectionView? _processView;
    private double _processCpuThreshold;
    /// <summary>
    /// ApplyProfile clears all three flags before it re-evaluates alerts, so the next check runs
    /// against the newly loaded thresholds.
    /// </summary>
    private bool _alertCpuActive;
    private bool _alertGpuActive;
    private bool _alertRamActive;
    private List<UserRow>? _usersCache;
    private bool _usersRefreshInProgress;
    private string? _networkAdapterId;
    private string? _networkLatencyGateway;
    private bool _networkLatencyProbeInProgress;
    private long _networkPreviousReceived;
    private long _networkPreviousSent;
    /// <summary>
    /// A value of 0 means the probe found no clock. UpdateDashboard then shows "--" unless a clock
    /// sensor exists.
    /// </summary>
    private int _fallbackRamClockMhz;
    /// <summary>
    /// This is set only while the notifications window is open. AddNotification calls it so the
    /// open list redraws.
    /// </summary>
    private Action? _refreshNotificationsView;
    /// <summary>
    /// UpdateDashboard feeds this history at most once every 30 seconds, so the storage sparkline
    /// spans a much longer time than the others.
    /// </summary>
    private readonly SampleHistory _storageHistory = new(40);

    /// <summary>
    /// The path is %LocalAppData%\BridaTec\notifications.json. SaveNotifications creates the folder
    /// before writing.
    /// </summary>
    private static readonly string NotificationsPath =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BridaTec", "notifications.json");

    /// <summary>
    /// Names are compared ignoring case and without ".exe", which is the form Process.ProcessName
    /// gives. IsProtectedProcess also protects PIDs 0 and 4 and this app's own process.
    /// </summary>
    private static readonly HashSet<string> ProtectedProcessNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "System", "Idle", "Registry", "Memory Compression", "smss", "csrss", "wininit", "winlogon", "services", "lsass",
        "svchost", "dwm", "fontdrvhost", "BridaTec.HardwareService"
    };

    // ===== SENSOR LOOK-UPS =====

    private static bool Contains(string? text, string part) => text?.Contains(part, StringComparison.OrdinalIgnoreCase) == true;

    // "Virtual Memory" hardware repeats the physical memory's sensor names with the commit figures.
    private static bool Matches(SensorReading reading, string sensorType, string? name) =>
        Contains(reading.SensorType, sensorType) && (name is null || Contains(reading.Name, name)) && !Contains(reading.HardwareName, "Virtual");

    /// <summary>
    /// The hardware type is matched as a substring ignoring case. The first match in reading order
    /// wins when several fit.
    /// </summary>
    private static SensorReading? Find(IReadOnlyList<SensorReading> readings, string hardware, string sensorType, string? name) =>
        readings.FirstOrDefault(reading => Contains(reading.HardwareType, hardware) && Matches(reading, sensorType, name));

    /// <summary>
    /// This ignores the hardware type, so it is only used as a late fallback.
    /// </summary>
    private static SensorReading? FindBySensor(IReadOnlyList<SensorReading> readings, string sensorType, string name) =>
        readings.FirstOrDefault(reading => Matches(reading, sensorType, name));

    // Only throughput sensors: the data totals are named "Data Downloaded"/"Data Uploaded" too.
    private static SensorReading? FindNetworkThroughput(IReadOnlyList<SensorReading> readings, string direction) =>
        readings.Where(reading => Contains(reading.HardwareType, "network") && string.Equals(reading.SensorType, "Throughput", StringComparison.OrdinalIgnoreCase) && Contains(reading.Name, direction))
            .MaxBy(reading => reading.Value);

    // "Distance to TjMax" is a temperature-typed reading of the headroom, not of the CPU.
    private static SensorReading? FindCpuTemperature(IReadOnlyList<SensorReading> readings)
    {
        var temperatures = readings.Where(reading => Contains(reading.HardwareType, "cpu") && Matches(reading, "temperature", null) && !Contains(reading.Name, "Distance to TjMax")).ToList();
        // Preferred names are checked in this order. When none is present, any remaining CPU
        // temperature is used.
        foreach (var name in new[] { "Package", "Tctl/Tdie", "Average", "Max" })
            if (temperatures.FirstOrDefault(reading => Contains(reading.Name, name)) is { } match) return match;
        return temperatures.FirstOrDefault();
    }

    /// <summary>
    /// UpdateDashboard divides these values by 1024 to show GB.
    /// </summary>
    private static SensorReading? FindGpuMemory(IReadOnlyList<SensorReading> readings, string name) => Find(readings, "gpu", "smalldata", name);

    private static SensorReading? FindRamClock(IReadOnlyList<SensorReading> readings) => Find(readings, "memory", "clock", null);

    /// <summary>
    /// Load is derived as used / (used + available). For example, 6 used and 10 available gives
    /// 37.5%.
    /// </summary>
    private static SensorReading? FindMemoryLoadFallback(IReadOnlyList<SensorReading> readings)
    {
        var used = Find(readings, "memory", "data", "used");
        var available = Find(readings, "memory", "data", "available");
        // The sum > 0 check prevents division by zero when both sensors read 0.
        if (used is not null && available is not null && used.Value + available.Value > 0)
            return new SensorReading("Memory", used.HardwareName, "Load", "Memory", 100f * used.Value / (used.Value + available.Value));
        // If the sensor data can't be used, the OS-reported memory load is taken instead. The
        // result is null only if that call fails too.
        var status = new MemoryStatusEx();
        return GlobalMemoryStatusEx(status) ? new SensorReading("Memory", "Total Memory", "Load", "Memory", status.MemoryLoad) : null;
    }

    /// <summary>
    /// Each slot tries the named sensor first, then any sensor of that type on the same hardware.
    /// RAM also tries "ram" hardware, then any "memory" load, then the derived load.
    /// </summary>
    private static (SensorReading? Cpu, SensorReading? Gpu, SensorReading? Ram, SensorReading? CpuTemp, SensorReading? GpuTemp, SensorReading? Down, SensorReading? Up)
        FindMainReadings(IReadOnlyList<SensorReading> readings) => (
            Find(readings, "cpu", "load", "total") ?? Find(readings, "cpu", "load", null),
            Find(readings, "gpu", "load", "core") ?? Find(readings, "gpu", "load", null),
            Find(readings, "memory", "load", "memory") ?? Find(readings, "ram", "load", null) ?? FindBySensor(readings, "load", "memory") ?? FindMemoryLoadFallback(readings),
            FindCpuTemperature(readings),
            Find(readings, "gpu", "temperature", "core") ?? Find(readings, "gpu", "temperature", null),
            FindNetworkThroughput(readings, "download") ?? FindNetworkThroughput(readings, "received"),
            FindNetworkThroughput(readings, "upload") ?? FindNetworkThroughput(readings, "sent"));

    // ===== MEMORY FACTS =====

    private static double GetTotalPhysicalMemoryGb()
    {
        var status = new MemoryStatusEx();
        // Bytes are converted to GiB. The result is 0 when the call fails, and UpdateDashboard
        // shows 0 as "--".
        return GlobalMemoryStatusEx(status) ? status.TotalPhysical / (1024.0 * 1024 * 1024) : 0;
    }

    // Windows reports the installed size less what the firmware and integrated graphics reserve.
    private static double RoundRamCapacity(double gb) =>
        gb <= 0 ? 0 : new double[] { 1, 2, 3, 4, 6, 8, 12, 16, 24, 32, 48, 64, 96, 128, 192, 256 }.FirstOrDefault(size => size >= gb - 0.05, Math.Ceiling(gb));

    /// <summary>
    /// This reads ConfiguredClockSpeed and SMBIOSMemoryType of the first memory module only. The
    /// output is one line in the form "clock;type".
    /// </summary>
    private async Task ProbeConfiguredRamClockAsync()
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo("powershell.exe",
                "-NoProfile -Command \"Get-CimInstance Win32_PhysicalMemory | Select-Object -First 1 | ForEach-Object { \\\"$($_.ConfiguredClockSpeed);$($_.SMBIOSMemoryType)\\\" }\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });
            if (process is null) return;
            // Output is read to the end before waiting for exit, so a full redirected pipe can't
            // stall the child process.
            var parts = (await process.StandardOutput.ReadToEndAsync()).Trim().Split(';');
            await process.WaitForExitAsync();
            // Both fields must be present. A value that fails to parse leaves the previous one in
            // place.
            if (parts.Length == 2 && int.TryParse(parts[0], out var clock)) _fallbackRamClockMhz = clock;
            // Codes outside this list give an empty string, which the dashboard shows as "--".
            if (parts.Length == 2 && int.TryParse(parts[1], out var type))
                _fallbackRamMemoryType = type switch { 20 => "DDR", 21 => "DDR2", 24 => "DDR3", 26 => "DDR4", 30 => "LPDDR4", 34 => "DDR5", 35 => "LPDDR5", _ => string.Empty };
            // The dashboard is redrawn without animation so the probed values appear at once.
            // Before the first snapshot arrives, the next regular update picks them up.
            if (_latestSensorSnapshot is not null && IsVisible) UpdateDashboard(_latestSensorSnapshot, false);
        }
        catch
        {
            // No PowerShell or CIM here: the RAM clock stays unknown.
        }
    }

    // ===== DASHBOARD AND PERFORMANCE =====

    private void UpdateDashboard(SensorSnapshot snapshot, bool animate)
    {
        var readings = snapshot.Readings;
        var main = FindMainReadings(readings);
        var cpuClock = Find(readings, "cpu", "clock", "core") ?? Find(readings, "cpu", "clock", null);
        var gpuClock = Find(readings, "gpu", "clock", "core") ?? Find(readings, "gpu", "clock", null);
        var cpuPower = Find(readings, "cpu", "power", "package") ?? Find(readings, "cpu", "power", null);
        var gpuPower = Find(readings, "gpu", "power", null);
        var ramUsed = Find(readings, "memory", "data", "used");
        var vramUsed = FindGpuMemory(readings, "memory used");
        var vramTotal = FindGpuMemory(readings, "memory total");
        // A clock sensor wins over the probe. The probed clock is used only when it is above 0.
        var ramClock = FindRamClock(readings)?.Value ?? (_fallbackRamClockMhz > 0 ? _fallbackRamClockMhz : null);
        bool polish = _language == "pl-PL";
        string peak = polish ? "Szczyt" : "Peak";
        string ClockText(SensorReading? reading) => reading is null ? "--" : Clock(reading.Value);
        string Watts(SensorReading? reading) => reading is null ? "--" : $"{reading.Value:0} W";
        string used = ramUsed is null ? "--" : $"{ramUsed.Value:0.0} GB";
        string total = _totalPhysicalMemoryGb > 0 ? $"{_totalPhysicalMemoryGb:0} GB" : "--";
        string ramClockText = ramClock is null ? "--" : $"{ramClock:0} MHz";
        // VRAM values are in MB. For example, used 3072 and total 8192 gives "3 / 8 GB", and with
        // no used reading it gives "8 GB".
        string vram = vramTotal is null ? "--" : vramUsed is null ? $"{vramTotal.Value / 1024f:0.#} GB" : $"{vramUsed.Value / 1024f:0.#} / {vramTotal.Value / 1024f:0.#} GB";
        // A missing throughput sensor counts as 0 rather than "--".
        string download = "↓ " + FormatRate(main.Down?.Value ?? 0);
        string upload = "↑ " + FormatRate(main.Up?.Value ?? 0);
        string cpuName = FindComponent(readings, "cpu") ?? "CPU";
        string gpuName = FindComponent(readings, "gpu") ?? "GPU";

        CpuUsageTop.Text = CpuUsageDetail.Text = PerfCpuText.Text = Percent(main.Cpu);
        CpuTempTop.Text = CpuTempDetail.Text = PerfCpuTempText.Text = PerfSummaryCpuTemp.Text = Temperature(main.CpuTemp);
        CpuClockTop.Text = CpuClockDetail.Text = PerfCpuClockText.Text = ClockText(cpuClock);
        CpuPowerDetail.Text = PerfCpuPowerText.Text = Watts(cpuPower);
        GpuUsageTop.Text = GpuUsageDetail.Text = PerfGpuText.Text = Percent(main.Gpu);
        GpuTempTop.Text = GpuTempDetail.Text = PerfGpuTempText.Text = PerfSummaryGpuTemp.Text = Temperature(main.GpuTemp);
        GpuClockTop.Text = GpuClockDetail.Text = PerfGpuClockText.Text = ClockText(gpuClock);
        GpuPowerDetail.Text = PerfGpuPowerText.Text = Watts(gpuPower);
        GpuVramDetail.Text = vram;
        RamUsageTop.Text = RamUsageDetail.Text = PerfRamText.Text = Percent(main.Ram);
        RamUsedTop.Text = $"{used} / {total}";
        RamUsedDetail.Text = PerfRamUsedText.Text = PerfSummaryRamUsed.Text = used;
        RamTotalDetail.Text = PerfRamTotalText.Text = total;
        RamClockDetail.Text = PerfRamClockText.Text = ramClockText;
        RamMemoryTypeDetail.Text = _fallbackRamMemoryType.Length == 0 ? "--" : _fallbackRamMemoryType;
        NetDownloadDetail.Text = PerfDownloadText.Text = download;
        NetUploadDetail.Text = PerfUploadText.Text = upload;
        PerfNetworkText.Text = FormatRate((main.Down?.Value ?? 0) + (main.Up?.Value ?? 0));

        // Peaks come from the sample histories, not from this snapshot alone.
        PerfCpuPeakText.Text = $"{peak}: {_cpuHistory.Maximum:0}%";
        PerfGpuPeakText.Text = $"{peak}: {_gpuHistory.Maximum:0}%";
        PerfRamPeakText.Text = $"{peak}: {_ramHistory.Maximum:0}%";
        PerfNetworkPeakText.Text = $"{peak}: {FormatRate((float)_networkHistory.Maximum)}";
        CpuSparklinePath.Data = MakeSparkline(_cpuHistory);
        GpuSparklinePath.Data = MakeSparkline(_gpuHistory);
        RamSparklinePath.Data = MakeSparkline(_ramHistory);
        // The long graphs read the whole history: draw only those on show (navigation redraws them when shown).
        if (PerformanceSection.Visibility == Visibility.Visible)
        {
            PerfCpuGraph.Data = MakeGraph(_cpuHistory, false);
            PerfGpuGraph.Data = MakeGraph(_gpuHistory, false);
            PerfRamGraph.Data = MakeGraph(_ramHistory, false);
            PerfNetworkGraph.Data = MakeGraph(_networkHistory, true);
        }
        // The activity graph is redrawn only while the dashboard is on show.
        if (DashboardContent.Visibility == Visibility.Visible) RefreshActivityGraphRange();

        PerfCpuNameText.Text = BottomCpuNameText.Text = cpuName;
        PerfGpuNameText.Text = BottomGpuNameText.Text = gpuName;
        // TrimEnd drops the trailing space when the memory type is empty.
        PerfMemoryHardwareText.Text = $"{(polish ? "Pamięć" : "Memory")}: {total} {_fallbackRamMemoryType}".TrimEnd();
        BottomGpuVramText.Text = "VRAM: " + vram;
        // TickCount64 counts milliseconds since boot, so this shows system uptime rather than app
        // uptime.
        BottomUptimeText.Text = $"{(polish ? "Czas pracy" : "Uptime")}: {FormatUptime(TimeSpan.FromMilliseconds(Environment.TickCount64))}";

        // These values rarely change, so the registry reads run at most once a minute.
        if (DateTime.UtcNow - _lastHardwareSummaryRefreshUtc >= TimeSpan.FromMinutes(1))
        {
            _lastHardwareSummaryRefreshUtc = DateTime.UtcNow;
            // At least 1 physical core is shown, even if the count comes back as 0.
            CpuCoresDetail.Text = $"{Math.Max(1, GetPhysicalCoreCountFromEnvironment())} / {Environment.ProcessorCount}";
            const string windowsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            const string biosKey = @"HARDWARE\DESCRIPTION\System\BIOS";
            // The build is read from the registry first and falls back to Environment.OSVersion.
            string build = ReadRegistryString(windowsKey, "CurrentBuildNumber") ?? Environment.OSVersion.Version.Build.ToString();
            BottomOsNameText.Text = WindowsProductName(build);
            // Trim removes the leading space when DisplayVersion is missing.
            BottomOsVersionText.Text = $"{ReadRegistryString(windowsKey, "DisplayVersion")} ({(polish ? "kompilacja" : "build")} {build})".Trim();
            BottomMotherboardText.Text = CleanBoardName(ReadRegistryString(biosKey, "BaseBoardManufacturer"), ReadRegistryString(biosKey, "BaseBoardProduct"));
            BottomCpuDetailsText.Text = $"{(polish ? "Rdzenie / wątki" : "Cores / threads")}: {CpuCoresDetail.Text}";
        }

        // Drive usage is sampled at most every 30 seconds, and only then added to _storageHistory.
        if (DateTime.UtcNow - _lastSystemDriveRefreshUtc >= TimeSpan.FromSeconds(30))
        {
            _lastSystemDriveRefreshUtc = DateTime.UtcNow;
            try
            {
                // The drive is the root of the system directory, with "C:\" used when no root is
                // found.
                var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\");
                // For example, a 500 GB drive with 200 GB free gives 60%.
                double usedPercent = 100.0 * (drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize;
                _storageHistory.Add(usedPercent);
                StorageUsageTop.Text = $"{usedPercent:0}%";
                StorageCapacityTop.Text = $"{FormatStorageBytes(drive.TotalSize - drive.AvailableFreeSpace)} / {FormatStorageBytes(drive.TotalSize)}";
                StorageSparklinePath.Data = MakeSparkline(_storageHistory);
                // Passing null removes any earlier animation, which would otherwise mask the Value
                // set on the next line.
                StorageUsageBar.BeginAnimation(RangeBase.ValueProperty, animate ? new DoubleAnimation(usedPercent, TimeSpan.FromMilliseconds(300)) : null);
                StorageUsageBar.Value = usedPercent;
            }
            catch
            {
                // On failure both texts show "--", while the bar, history and sparkline keep their
                // last values.
                StorageUsageTop.Text = StorageCapacityTop.Text = "--";
            }
        }
    }

    /// <summary>
    /// Percentages are rounded to whole numbers.
    /// </summary>
    private static string Percent(SensorReading? reading) => reading is null ? "--" : $"{reading.Value:0}%";

    private string Temperature(SensorReading? reading) => reading is null ? "--" : FormatTemperatureSetting(reading.Value);

    // ===== PROCESSES =====

    private async Task RefreshProcessesAsync()
    {
        var now = DateTime.UtcNow;
        double elapsedSeconds = (now - _previousProcessSample).TotalSeconds;
        // A private copy is taken so the background task never reads the field that gets rewritten
        // after the await.
        var previousCpu = new Dictionary<int, TimeSpan>(_previousProcessCpu);
        var cpuTimes = new Dictionary<int, TimeSpan>();
        var snapshot = await Task.Run(() =>
        {
            var rows = new List<ProcessData>();
            foreach (var process in Process.GetProcesses())
            {
                // Each Process object is disposed, including the ones skipped by the catch.
                using (process)
                {
                    try
                    {
                        double cpu = 0;
                        try
                        {
                            var cpuTime = process.TotalProcessorTime;
                            cpuTimes[process.Id] = cpuTime;
                            // The CPU share is CPU time used / elapsed wall time / logical
                            // processors. For example, 0.5 s over 1 s on 8 processors gives 6.25%.
                            // A process seen for the first time shows 0.
                            if (elapsedSeconds > 0 && previousCpu.TryGetValue(process.Id, out var before))
                                cpu = Math.Clamp((cpuTime - before).TotalSeconds / elapsedSeconds / Environment.ProcessorCount * 100, 0, 100);
                        }
                        catch
                        {
                            // Access denied: the process is listed without its CPU share.
                        }

                        // Working set is converted from bytes to MB.
                        rows.Add(new ProcessData(process.ProcessName, process.Id, cpu, process.WorkingSet64 / (1024.0 * 1024), process.Threads.Count));
                    }
                    catch
                    {
                        // The process exited while it was read.
                    }
                }
            }

            return new ProcessSnapshot(rows);
        });

        // Only PIDs read this round are kept, so exited processes drop out of the next delta.
        _previousProcessCpu.Clear();
        foreach (var pair in cpuTimes) _previousProcessCpu[pair.Key] = pair.Value;
        _previousProcessSample = now;

        // Rows are keyed by PID. Matching rows are updated in place so their selection and
        // bindings survive; rows left over afterwards belong to exited processes.
        var existing = _processRows.ToDictionary(row => row.Pid);
        foreach (var data in snapshot.Rows)
        {
            if (existing.Remove(data.Pid, out var row))
            {
                row.Update(data);
                continue;
            }

            // A new row restores its checked state from _checkedProcessIds.
            row = new ProcessRow(data) { IsChecked = _checkedProcessIds.Contains(data.Pid) };
            row.PropertyChanged += ProcessRow_PropertyChanged;
            _processRows.Add(row);
        }

        foreach (var gone in existing.Values)
        {
            _processRows.Remove(gone);
            // Checked ids of exited processes are forgotten so a reused PID doesn't come back
            // checked.
            _checkedProcessIds.Remove(gone.Pid);
        }

        _processView?.Refresh();
        // When a view exists, the filtered view is counted, so the number matches the visible
        // rows.
        ProcessCountText.Text = $"({_processView?.Cast<object>().Count() ?? _processRows.Count})";
        UpdateEndSelectedButton();
    }

    /// <summary>
    /// PIDs 0 and 4 and this process itself are always protected, whatever their names.
    /// </summary>
    private static bool IsProtectedProcess(ProcessRow row) =>
        row.Pid is 0 or 4 || row.Pid == Environment.ProcessId || ProtectedProcessNames.Contains(row.Name);

    private void ShowProcessDetails(ProcessRow row)
    {
        bool polish = _language == "pl-PL";
        string path = "--", started = "--";
        try
        {
            using var process = Process.GetProcessById(row.Pid);
            // MainModule and StartTime throw for protected or exited processes, so those fields
            // keep "--".
            path = process.MainModule?.FileName ?? "--";
            started = process.StartTime.ToString("g", CultureInfo.GetCultureInfo(_language));
        }
        catch
        {
            // Protected or exited: only the sampled figures are known.
        }

        ShowSysMessage(row.Name, string.Join(Environment.NewLine,
            $"PID: {row.Pid}",
            $"CPU: {row.Cpu:0.#}%",
            $"{(polish ? "Pamięć" : "Memory")}: {row.MemoryMb:0.#} MB",
            $"{T("Threads")}: {row.Threads}",
            $"{(polish ? "Ścieżka" : "Path")}: {path}",
            $"{(polish ? "Uruchomiono" : "Started")}: {started}"), "OK");
    }

    private async void EndProcessMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Only a menu item tagged with a ProcessRow acts. The handler is async void because it is
        // an event handler.
        if (sender is System.Windows.Controls.MenuItem { Tag: ProcessRow row })
            await EndProcessesAsync(new List<ProcessRow> { row });
    }

    // ===== NOTIFICATIONS =====

    private void AddNotification(string title, string message, string kind, bool toast)
    {
        // The newest notification goes first. Anything past 100 is cut from the end, so the oldest
        // are dropped.
        _notifications.Insert(0, new AppNotification(DateTime.Now, title, message, kind, false));
        if (_notifications.Count > 100) _notifications.RemoveRange(100, _notifications.Count - 100);
        // The list is saved on every add, before any toast is shown.
        SaveNotifications();
        UpdateNotificationIndicator();
        _refreshNotificationsView?.Invoke();
        if (!toast) return;

        // A balloon needs the tray icon (uID 1) to exist. NIM_MODIFY with only NIF_INFO changes
        // the balloon and leaves the icon and tooltip as they are.
        EnsureTrayIcon();
        var data = new NOTIFYICONDATA
        {
            cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<NOTIFYICONDATA>(),
            hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle,
            uID = 1,
            uFlags = NIF_INFO,
            szInfoTitle = title,
            szInfo = message,
            dwInfoFlags = kind == "Warning" ? NIIF_WARNING : NIIF_INFO
        };
        Shell_NotifyIcon(NIM_MODIFY, ref data);
    }

    private void SaveNotifications()
    {
        try
        {
            // The folder may not exist yet on first run.
            Directory.CreateDirectory(Path.GetDirectoryName(NotificationsPath)!);
            File.WriteAllText(NotificationsPath, JsonSerializer.Serialize(_notifications));
        }
        catch
        {
            // Notifications stay in memory for this session.
        }
    }

    private void LoadNotifications()
    {
        try
        {
            // Entries are appended to the current list. A file containing JSON null adds nothing.
            if (File.Exists(NotificationsPath))
                _notifications.AddRange(JsonSerializer.Deserialize<List<AppNotification>>(File.ReadAllText(NotificationsPath)) ?? new());
        }
        catch
        {
            // A damaged file starts an empty list.
        }

        UpdateNotificationIndicator();
    }

    /// <summary>
    /// The dot is shown while any notification is unread.
    /// </summary>
    private void UpdateNotificationIndicator() =>
        NotificationDot.Visibility = _notifications.Any(notification => !notification.Read) ? Visibility.Visible : Visibility.Collapsed;
}
