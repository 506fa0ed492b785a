/*
 * Defines the native structures used for tray icons, token users and logical processor queries,
 * and reads PresentMon's CSV output into per-process frame-time samples. RunPresentMonLoopAsync
 * consumes the process's standard output: it skips lines until it finds the CSV header and locates
 * the needed columns in it. It then parses each data row into a queue keyed by process ID, guarded
 * by _fpsLock. Status text and errors go into shared fields, and UpdateFpsSupportStatus is posted
 * to the dispatcher so the UI thread refreshes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using BridaTec.Core;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Clipboard = System.Windows.Clipboard;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using Orientation = System.Windows.Controls.Orientation;
using WpfColor = System.Windows.Media.Color;
using WpfKeyboard = System.Windows.Input.Keyboard;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;
using WpfTextDataFormat = System.Windows.TextDataFormat;
using WpfThickness = System.Windows.Thickness;
using WpfVector = System.Windows.Vector;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Sequential layout with the Unicode charset keeps the native field order and makes each
    /// ByValTStr field an inline UTF-16 buffer of the stated character count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NOTIFYICONDATA
    {
        public uint cbSize;
        public IntPtr hWnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public IntPtr hIcon;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;

        public uint dwState;
        public uint dwStateMask;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;

        /// <summary>
        /// A single field serves as both the balloon timeout and the version value, as in the
        /// native union.
        /// </summary>
        public uint uTimeoutOrVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;

        public uint dwInfoFlags;
        public Guid guidItem;
        public IntPtr hBalloonIcon;
    }

    /// <summary>
    /// Mirrors the native TOKEN_USER layout, where User.Sid points into the same buffer that the
    /// token query fills.
    /// </summary>
    private struct TokenUser
    {
        public SidAndAttributes User;
    }

    private struct SidAndAttributes
    {
        public IntPtr Sid;
        public int Attributes;
    }

    private struct SystemLogicalProcessorInformation
    {
        public nuint ProcessorMask;
        public LogicalProcessorRelationship Relationship;

        /// <summary>
        /// These 16 bytes take up the native union area, so the marshaled element size matches the
        /// entries the OS writes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Reserved;
    }

    private enum LogicalProcessorRelationship
    {
        RelationProcessorCore = 0
    }

    private async Task RunPresentMonLoopAsync(Process process, CancellationToken cancellationToken)
    {
        try
        {
            var reader = process.StandardOutput;
            string? header = null;
            // Lines before the header are read and dropped, so no row is parsed until the column
            // positions are known.
            while (!cancellationToken.IsCancellationRequested && !process.HasExited)
            {
                var line = await reader.ReadLineAsync();
                if (line is null) break;
                // Strips a leading byte-order mark and whitespace so that the header match and the
                // number parsing see clean text.
                var s = line.TrimStart('\uFEFF', ' ', '\t');
                if (s.StartsWith("Application,", StringComparison.OrdinalIgnoreCase))
                {
                    header = s;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(header))
            {
                // An earlier, more specific error is kept rather than replaced with this generic
                // one.
                if (_fpsLastError is null)
                    _fpsLastError = _language == "pl-PL" ? "brak danych CSV z PresentMon" : "no CSV data received from PresentMon";
                Dispatcher.BeginInvoke(new Action(UpdateFpsSupportStatus));
                return;
            }

            _fpsStatus = _language == "pl-PL" ? "PresentMon: aktywny" : "PresentMon: active";
            Dispatcher.BeginInvoke(new Action(UpdateFpsSupportStatus));

            var columns = ParseCsvLine(header);
            var appColumn = FindCsvColumn(columns, "Application");
            var pidColumn = FindCsvColumn(columns, "ProcessID");
            var msColumn = FindCsvColumn(columns, "MsBetweenPresents");
            // The Application column is optional and only supplies a display name, but the loop
            // cannot work without the process ID and the frame time.
            if (pidColumn < 0 || msColumn < 0)
            {
                _fpsLastError = _language == "pl-PL" ? "brak kolumn ProcessID/MsBetweenPresents" : "ProcessID/MsBetweenPresents columns missing";
                Dispatcher.BeginInvoke(new Action(UpdateFpsSupportStatus));
                return;
            }

            while (!cancellationToken.IsCancellationRequested && !process.HasExited)
            {
                var line = await reader.ReadLineAsync();
                if (line is null) break;
                var data = line.TrimStart('\uFEFF', ' ', '\t');
                // PresentMon can print the header again mid-stream, and those repeats are skipped
                // rather than parsed as data.
                if (data.Length == 0 || data.StartsWith("Application,", StringComparison.OrdinalIgnoreCase)) continue;
                var parts = ParseCsvLine(data);
                // Rows too short to reach either required column are ignored, so the indexes below
                // stay within range.
                if (pidColumn >= parts.Count || msColumn >= parts.Count) continue;
                if (!int.TryParse(parts[pidColumn], NumberStyles.Integer, CultureInfo.InvariantCulture, out var pid)) continue;
                if (!double.TryParse(parts[msColumn], NumberStyles.Float, CultureInfo.InvariantCulture, out var ms)) continue;
                // Frame times outside the range above 0.05 ms and up to 1000 ms are dropped. For
                // example, 16.67 ms (about 60 FPS) is kept, while 0.01 ms or 2000 ms is discarded.
                if (!double.IsFinite(ms) || ms <= 0.05 || ms > 1000.0) continue;
                var appName = appColumn >= 0 && appColumn < parts.Count ? parts[appColumn] : string.Empty;
                var now = DateTime.UtcNow;
                lock (_fpsLock)
                {
                    if (!_fpsSamplesByPid.TryGetValue(pid, out var queue))
                    {
                        queue = new Queue<FpsSample>();
                        _fpsSamplesByPid[pid] = queue;
                    }
                    // This is measured across all processes. A gap of more than 3 s since the last
                    // accepted sample counts as a fresh start and triggers a status refresh.
                    var firstSampleSeen = now - _fpsLastSampleAtUtc > TimeSpan.FromSeconds(3);
                    queue.Enqueue(new FpsSample(now, ms));
                    _fpsLastSampleAtUtc = now;
                    if (firstSampleSeen)
                        Dispatcher.BeginInvoke(new Action(UpdateFpsSupportStatus), DispatcherPriority.Background);
                    // Each queue keeps only an 8-second window. With samples at 0 s and 9 s, the 0
                    // s sample is removed when the 9 s one arrives.
                    while (queue.Count > 0 && now - queue.Peek().TimestampUtc > TimeSpan.FromSeconds(8))
                        queue.Dequeue();
                    // A hard cap of 2500 samples bounds memory for very high frame rates, even
                    // within the 8-second window.
                    while (queue.Count > 2500)
                        queue.Dequeue();
                    if (!string.IsNullOrWhiteSpace(appName))
                        _fpsProcessNames[pid] = appName;
                    // Once more than 64 processes are tracked, any process whose queue is empty or
                    // whose newest sample is older than 8 s is removed from both maps. The process
                    // that was just updated always survives this pass.
                    if (_fpsSamplesByPid.Count > 64)
                    {
                        foreach (var oldPid in _fpsSamplesByPid.Where(pair => pair.Value.Count == 0 || now - pair.Value.Last().TimestampUtc > TimeSpan.FromSeconds(8)).Select(pair => pair.Key).ToList())
                        {
                            _fpsSamplesByPid.Remove(oldPid);
                            _fpsProcessNames.Remove(oldPid);
                        }
                    }
                }
            }
        }
        catch { }
    }
}
