/*
 * Supporting members and nested types for the main window: tray handling on minimize, text access
 * to named controls, sensor lookups, registry writes for monitoring settings, hotkey registration
 * and refresh of a companion window. SampleHistory is a bounded ring buffer of numeric samples
 * that serves its latest values, a cached maximum and bucket-averaged tails. The companion refresh
 * reads the shared CPU, GPU, RAM and network histories and FPS state fields and writes them into
 * the controls held by a CompanionModeUi. ThemePalette holds colour strings with defaults and can
 * be cloned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using BridaTec.Core;
using Path = System.Windows.Shapes.Path;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Normal and Maximized are stored in _windowStateBeforeTray, so that field keeps the last
    /// non-minimized state.
    /// </summary>
    private void OnStateChanged(object? sender, EventArgs e)
    {
        if (WindowState == WindowState.Normal || WindowState == WindowState.Maximized)
        {
            _windowStateBeforeTray = WindowState;
            return;
        }

        // All three must hold: the tray checkbox exists and is checked (null or indeterminate
        // counts as no), and the window is still visible, so a window that is already hidden is
        // not hidden again.
        if (WindowState == WindowState.Minimized && MinimizeToTrayCheck?.IsChecked == true && IsVisible)
        {
            // Delay the removal from the taskbar until the minimize animation and focus
            // handling have completed.
            Dispatcher.BeginInvoke(new Action(HideToTray), DispatcherPriority.Background);
        }
    }

    /// <summary>
    /// Looks the name up among named elements and writes to a TextBlock or TextBox; a missing name
    /// or any other element type is silently ignored.
    /// </summary>
    private void SetText(string name, string value)
    {
        if (FindName(name) is TextBlock block)
        {
            block.Text = value;
        }
        else if (FindName(name) is TextBox box)
        {
            box.Text = value;
        }
    }

    /// <summary>
    /// Scans in list order and returns the first hardware name whose type matches through the
    /// Contains helper; readings with a blank name are skipped rather than returned, and null means
    /// no match.
    /// </summary>
    internal static string? FindComponent(IReadOnlyList<SensorReading> items, string type)
    {
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];

            if (Contains(item.HardwareType, type) &&
                !string.IsNullOrWhiteSpace(item.HardwareName))
            {
                return item.HardwareName;
            }
        }

        return null;
    }

    /// <summary>
    /// Mirrors SetText: a missing name or an element that is neither TextBlock nor TextBox yields
    /// an empty string, not null.
    /// </summary>
    private string GetText(string name)
    {
        if (FindName(name) is TextBlock block)
        {
            return block.Text;
        }

        if (FindName(name) is TextBox box)
        {
            return box.Text;
        }

        return "";
    }

    /// <summary>
    /// The prefix must match exactly by ordinal comparison and the remainder must parse as an int.
    /// With prefix "P-", "P-42" and "P--5" pass, while "P-" (empty remainder), "P-4x" and a
    /// remainder above int.MaxValue fail.
    /// </summary>
    internal static bool IsOfficialUuid(string account, string prefix)
    {
        return account.StartsWith(prefix, StringComparison.Ordinal) &&
               int.TryParse(account.AsSpan(prefix.Length), out _);
    }

    /// <summary>
    /// All six values are stored as strings. Doubles use the invariant culture, so 0.5 is written
    /// as "0.5" even under a locale such as pl-PL that would write "0,5"; the bool is written as
    /// "True" or "False". If the subkey cannot be created or opened, nothing is written.
    /// </summary>
    private static void WriteMonitoringValues(RegistryKey root, string name, double monitoring, double processRefresh, bool alerts, double cpu, double gpu, double ram)
    {
        using var key = root.CreateSubKey(name);
        if (key is null)
        {
            return;
        }

        var invariant = CultureInfo.InvariantCulture;
        key.SetValue("MonitoringInterval", monitoring.ToString(invariant));
        key.SetValue("ProcessRefreshSeconds", processRefresh.ToString(invariant));
        key.SetValue("HardwareAlerts", alerts.ToString());
        key.SetValue("CpuAlert", cpu.ToString(invariant));
        key.SetValue("GpuAlert", gpu.ToString(invariant));
        key.SetValue("RamAlert", ram.ToString(invariant));
    }

    /// <summary>
    /// A virtual key of 0 means no key is assigned and counts as success without registering
    /// anything. MOD_NOREPEAT is always added so that holding the keys does not send repeated
    /// hotkey messages. On failure the message appears only when showErrors is set; the result is
    /// false either way.
    /// </summary>
    private bool TryRegisterHotKey(nint hwnd, bool showErrors, int id, uint modifiers, uint virtualKey, string label)
    {
        if (virtualKey == 0)
        {
            return true;
        }

        if (RegisterHotKey(hwnd, id, modifiers | MOD_NOREPEAT, virtualKey))
        {
            return true;
        }

        if (showErrors)
            ShowSysMessage(_language == "pl-PL" ? "Nie można ustawić skrótu" : "Unable to set hotkey",
                (_language == "pl-PL" ? "Windows nie pozwolił zarejestrować skrótu: " : "Windows could not register the hotkey: ") + label, "OK");
        return false;
    }

    /// <summary>
    /// Ring buffer that keeps at most the newest capacity samples, with a floor of 2. Storage
    /// starts at up to 256 slots and doubles on demand, capped at capacity. For capacity 1000 the
    /// buffer grows 256, 512, 1000, so once full the buffer length equals the capacity.
    /// </summary>
    private sealed class SampleHistory(int capacity)
    {
        private readonly int _capacity = Math.Max(2, capacity);
        private double[] _buffer = new double[Math.Min(256, Math.Max(2, capacity))];
        private int _start;
        private int _count;
        private double _maximum;
        private bool _maximumDirty;

        public int Count => _count;

        /// <summary>
        /// Non-finite input (NaN or infinity) is stored as 0. Until full, the value is appended
        /// after the newest slot; once full, the oldest slot at _start is overwritten and _start
        /// advances, so the count stays at capacity.
        /// </summary>
        public void Add(double value)
        {
            if (!double.IsFinite(value))
            {
                value = 0;
            }

            if (_count < _capacity)
            {
                EnsureCapacity(_count + 1);
                _buffer[(_start + _count) % _buffer.Length] = value;
                _count++;
            }
            else
            {
                // The value being evicted may be the current maximum, so the cache is marked stale
                // and the Maximum getter rescans.
                if (_buffer[_start] >= _maximum)
                {
                    _maximumDirty = true;
                }

                _buffer[_start] = value;
                _start = (_start + 1) % _buffer.Length;
            }

            // The first sample always replaces the cache, because the initial 0 would otherwise
            // stay as the maximum when every sample is negative.
            if (_count == 1 || value > _maximum)
            {
                _maximum = value;
            }
        }

        /// <summary>
        /// Returns 0 when empty; it rescans all stored samples only when an eviction has marked the
        /// cached value stale.
        /// </summary>
        public double Maximum
        {
            get
            {
                if (_count == 0)
                {
                    return 0;
                }

                if (!_maximumDirty)
                {
                    return _maximum;
                }

                var recalculated = double.MinValue;
                for (var index = 0; index < _count; index++)
                {
                    recalculated = Math.Max(recalculated, ValueAt(index));
                }

                _maximum = recalculated;
                _maximumDirty = false;
                return _maximum;
            }
        }

        /// <summary>
        /// Returns the newest samples, oldest first, clamped to what is stored; a negative request
        /// gives an empty array. With 10 stored and 4 requested, chronological indices 6 to 9 are
        /// copied.
        /// </summary>
        public double[] GetLast(int requestedCount)
        {
            var length = Math.Min(_count, Math.Max(0, requestedCount));
            var result = new double[length];
            var first = _count - length;
            for (var index = 0; index < length; index++)
            {
                result[index] = ValueAt(first + index);
            }

            return result;
        }

        /// <summary>
        /// Averages the newest samples into buckets so a long window fits into maxPoints values.
        /// For 300 requested and maxPoints 60, the bucket size is ceil(300/60)=5 and
        /// expectedBuckets is 60. With only 12 samples stored, there are ceil(12/5)=3 buckets
        /// covering indices 0–4, 5–9 and 10–11, and the last averages just two values.
        /// expectedBuckets always describes the full requested window, at least 2, even when fewer
        /// buckets are returned or the result is empty.
        /// </summary>
        public double[] GetAveragedTail(int requestedSamples, int maxPoints, out int expectedBuckets)
        {
            requestedSamples = Math.Max(1, requestedSamples);
            maxPoints = Math.Max(2, maxPoints);

            var availableSamples = Math.Min(_count, requestedSamples);
            var bucketSize = Math.Max(1, (int)Math.Ceiling(requestedSamples / (double)maxPoints));
            expectedBuckets = Math.Max(2, (int)Math.Ceiling(requestedSamples / (double)bucketSize));

            if (availableSamples == 0)
            {
                return Array.Empty<double>();
            }

            var bucketCount = (int)Math.Ceiling(availableSamples / (double)bucketSize);
            var result = new double[bucketCount];
            var first = _count - availableSamples;

            for (var bucket = 0; bucket < bucketCount; bucket++)
            {
                var bucketStart = bucket * bucketSize;
                var bucketEnd = Math.Min(availableSamples, bucketStart + bucketSize);
                double sum = 0;
                for (var index = bucketStart; index < bucketEnd; index++)
                {
                    sum += ValueAt(first + index);
                }

                result[bucket] = sum / (bucketEnd - bucketStart);
            }

            return result;
        }

        /// <summary>
        /// Index 0 is the oldest stored sample; the modulo wraps past the physical end of the
        /// array.
        /// </summary>
        private double ValueAt(int chronologicalIndex)
        {
            return _buffer[(_start + chronologicalIndex) % _buffer.Length];
        }

        /// <summary>
        /// Called only while the buffer is not yet full. Samples are copied in chronological order,
        /// which is why _start can be reset to 0 afterwards.
        /// </summary>
        private void EnsureCapacity(int required)
        {
            if (required <= _buffer.Length)
            {
                return;
            }

            var replacement = new double[Math.Min(_capacity, Math.Max(required, _buffer.Length * 2))];
            for (var index = 0; index < _count; index++)
            {
                replacement[index] = ValueAt(index);
            }

            _buffer = replacement;
            _start = 0;
        }
    }

    /// <summary>
    /// A missing value yields the fallback, and any stored value type is turned into text through
    /// ToString.
    /// </summary>
    private static string ReadPlainSetting(RegistryKey key, string setting, string fallback) => key.GetValue(setting)?.ToString() ?? fallback;

    /// <summary>
    /// Colour values are hex strings, and each property has a default.
    /// </summary>
    private sealed class ThemePalette
    {
        public string WindowBackground { get; set; } = "#07141D";
        public string SidebarBackground { get; set; } = "#071822";
        public string PanelBackground { get; set; } = "#0A1A24";
        public string PanelAltBackground { get; set; } = "#101B21";
        public string PopupBackground { get; set; } = "#071A23";
        public string InputBackground { get; set; } = "#101F28";
        public string PanelBorder { get; set; } = "#17303E";
        public string BorderStrong { get; set; } = "#244654";
        public string Accent { get; set; } = "#009DFF";
        public string AccentSecondary { get; set; } = "#1778B5";
        public string AccentBright { get; set; } = "#39A7E8";
        public string AccentDark { get; set; } = "#073D60";
        public string HoverBackground { get; set; } = "#123047";
        public string PressedBackground { get; set; } = "#0B2638";
        public string SelectedBackground { get; set; } = "#083A5C";
        public string TextPrimary { get; set; } = "#F4F7FA";
        public string TextSecondary { get; set; } = "#A8BAC7";
        public string TextMuted { get; set; } = "#718895";
        public string ScrollTrack { get; set; } = "#34393E";
        public string Warning { get; set; } = "#FF9F43";
        public string Danger { get; set; } = "#FF4157";
        public string Success { get; set; } = "#00E68A";
        public string ChartCpu { get; set; } = "#009DFF";
        public string ChartGpu { get; set; } = "#7546FF";
        public string ChartRam { get; set; } = "#00DF83";
        public string ChartNetwork { get; set; } = "#FF9F43";
        public string ChartStorage { get; set; } = "#39A7E8";

        /// <summary>
        /// Copies each property into a new instance, so edits to the copy leave the source
        /// unchanged. A property added to the class must also be added here, or the clone keeps its
        /// default.
        /// </summary>
        public ThemePalette Clone()
            => new()
            {
                WindowBackground = WindowBackground,
                SidebarBackground = SidebarBackground,
                PanelBackground = PanelBackground,
                PanelAltBackground = PanelAltBackground,
                PopupBackground = PopupBackground,
                InputBackground = InputBackground,
                PanelBorder = PanelBorder,
                BorderStrong = BorderStrong,
                Accent = Accent,
                AccentSecondary = AccentSecondary,
                AccentBright = AccentBright,
                AccentDark = AccentDark,
                HoverBackground = HoverBackground,
                PressedBackground = PressedBackground,
                SelectedBackground = SelectedBackground,
                TextPrimary = TextPrimary,
                TextSecondary = TextSecondary,
                TextMuted = TextMuted,
                ScrollTrack = ScrollTrack,
                Warning = Warning,
                Danger = Danger,
                Success = Success,
                ChartCpu = ChartCpu,
                ChartGpu = ChartGpu,
                ChartRam = ChartRam,
                ChartNetwork = ChartNetwork,
                ChartStorage = ChartStorage
            };
    }

    private sealed record FpsSample(DateTime TimestampUtc, double FrameMs);


    /// <summary>
    /// Holds the controls of one companion window, either the overlay variant or the normal one;
    /// every member must be supplied at construction.
    /// </summary>
    private sealed class CompanionModeUi
    {
        public required Window Window { get; init; }
        public required bool IsOverlay { get; init; }
        public required TextBlock CpuValue { get; init; }
        public required TextBlock CpuSub { get; init; }
        public required TextBlock GpuValue { get; init; }
        public required TextBlock GpuSub { get; init; }
        public required TextBlock RamValue { get; init; }
        public required TextBlock RamSub { get; init; }
        public required TextBlock NetworkValue { get; init; }
        public required TextBlock NetworkSub { get; init; }
        public required TextBlock FpsText { get; init; }
        public required TextBlock StatusText { get; init; }
        public required Ellipse StatusDot { get; init; }
        public required Grid MetricsGrid { get; init; }
        public required FrameworkElement CpuCard { get; init; }
        public required FrameworkElement GpuCard { get; init; }
        public required FrameworkElement RamCard { get; init; }
        public required FrameworkElement NetworkCard { get; init; }
        public required Path CpuGraph { get; init; }
        public required Path GpuGraph { get; init; }
        public required Path RamGraph { get; init; }
        public required Path NetworkGraph { get; init; }
        public required IReadOnlyList<FrameworkElement> GraphHosts { get; init; }
    }

    /// <summary>
    /// Does nothing for a null or hidden window. Otherwise it writes the preformatted metric texts,
    /// chooses one of three FPS displays, rebuilds all four mini graphs from the shared histories
    /// and sets the live status. In the overlay, items are prefixed with a bullet separator so they
    /// read as one line.
    /// </summary>
    private void RefreshCompanionWindow(CompanionModeUi? ui,
        (string CpuValue, string CpuSub, string GpuValue, string GpuSub, string RamValue, string RamSub,
         string NetValue, string NetSub, FpsSnapshot Fps) values)
    {
        if (ui is null || !ui.Window.IsVisible)
        {
            return;
        }

        ui.CpuValue.Text = values.CpuValue;
        ui.CpuSub.Text = values.CpuSub;
        ui.GpuValue.Text = values.GpuValue;
        ui.GpuSub.Text = values.GpuSub;
        ui.RamValue.Text = values.RamValue;
        ui.RamSub.Text = values.RamSub;
        ui.NetworkValue.Text = values.NetValue;
        ui.NetworkSub.Text = values.NetSub;

        var showFps = ShowFpsCheck?.IsChecked == true;
        if (!showFps)
        {
            ui.FpsText.Text = ui.IsOverlay ? "  •  FPS OFF" : "FPS OFF";
            ui.FpsText.ToolTip = _language == "pl-PL" ? "Monitorowanie FPS jest wyłączone." : "FPS monitoring is disabled.";
        }
        else if (values.Fps.CurrentFps is { } fps)
        {
            var text = $"FPS {fps:0}" + (values.Fps.OnePercentLow is { } low ? $"  •  1% {low:0}" : "");
            ui.FpsText.Text = ui.IsOverlay ? "  •  " + text : text;
            ui.FpsText.ToolTip = string.IsNullOrWhiteSpace(values.Fps.ProcessName) ? _fpsStatus : values.Fps.ProcessName + "\n" + _fpsStatus;
        }
        else
        {
            // With no current reading, ERR is shown if a last error is recorded or the status text
            // contains one of the listed English or Polish error phrases (case-insensitive);
            // otherwise WAIT is shown.
            var hasError = !string.IsNullOrWhiteSpace(_fpsLastError) ||
                _fpsStatus.Contains("error", StringComparison.OrdinalIgnoreCase) ||
                _fpsStatus.Contains("błąd", StringComparison.OrdinalIgnoreCase) ||
                _fpsStatus.Contains("not found", StringComparison.OrdinalIgnoreCase) ||
                _fpsStatus.Contains("nie znaleziono", StringComparison.OrdinalIgnoreCase) ||
                _fpsStatus.Contains("access denied", StringComparison.OrdinalIgnoreCase) ||
                _fpsStatus.Contains("odmowa dostępu", StringComparison.OrdinalIgnoreCase);

            var waiting = hasError ? "FPS ERR" : "FPS WAIT";
            ui.FpsText.Text = ui.IsOverlay ? "  •  " + waiting : waiting;
            ui.FpsText.ToolTip = _fpsStatus;
        }

        // The second argument is true only for the network graph.
        ui.CpuGraph.Data = MakeMiniGraph(_cpuHistory, false);
        ui.GpuGraph.Data = MakeMiniGraph(_gpuHistory, false);
        ui.RamGraph.Data = MakeMiniGraph(_ramHistory, false);
        ui.NetworkGraph.Data = MakeMiniGraph(_networkHistory, true);
        ui.StatusText.Text = ui.IsOverlay
            ? "  •  " + (_language == "pl-PL" ? "NAKŁADKA NA ŻYWO" : "LIVE OVERLAY")
            : (_language == "pl-PL" ? "Usługa sprzętowa • na żywo" : "Hardware service • live");
        // The dot is set to the theme's Success colour on every visible refresh.
        SetThemeResource(ui.StatusDot, Shape.FillProperty, "Success");
    }

    /// <summary>
    /// Blank paths are skipped. The others are made absolute, with relative ones resolved against
    /// the current directory, and added only if not already present in a case-insensitive
    /// comparison. Paths that GetFullPath rejects are dropped.
    /// </summary>
    private static void AddDirectory(List<string> directories, string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            var full = System.IO.Path.GetFullPath(path);
            if (!directories.Contains(full, StringComparer.OrdinalIgnoreCase))
            {
                directories.Add(full);
            }
        }
        catch
        {
            // Ignore invalid path entries.
        }
    }

    private sealed record SystemInfoDriveRow(string Name, string Details, string Capacity);

    private sealed record UserProcessRow(string Name, int Pid, string MemoryText, long MemoryBytes, int Threads);

    /// <summary>
    /// Returns the name of the first reading whose type matches any of the given parts. Unlike
    /// FindComponent, a blank or null name is returned as found and not skipped; with no parts or
    /// no match the result is null.
    /// </summary>
    internal static string? FindSensor(IEnumerable<SensorReading> items, params string[] typeParts)
        => items.FirstOrDefault(x => typeParts.Any(part => Contains(x.HardwareType, part)))?.HardwareName;
}
