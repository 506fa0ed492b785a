/*
 * Formatting helpers and graph builders for the main window turn raw readings into display text
 * and frozen WPF line geometries. The temperature, clock and rate formatters feed labels, and the
 * sparkline, activity-graph and full-graph builders each read a SampleHistory and map its values
 * onto a fixed drawing box. The helpers for physical cores and the registry return 0 or null on
 * failure instead of throwing. SetServiceState pushes one connection state to the main status
 * widgets and to the compact and overlay companion views.
 */
using System;
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows; using System.Windows.Input; using System.Windows.Media; using System.Windows.Controls; using System.Windows.Shapes; using System.Windows.Media.Animation; using System.IO.Compression; using System.Security.Cryptography;
using Microsoft.Win32;
using Shell = System.Windows.Shell;
using System.Text.Json; using System.Net.NetworkInformation;
using System.Diagnostics.Eventing.Reader;
using BridaTec.Core;
namespace BridaTec.App;
public partial class MainWindow : Window {
 /// <summary>
 /// The unit comes from the selected combo item's Tag, and a missing combo, selection or tag falls
 /// back to Celsius. Fahrenheit is rounded to a whole degree, so 25 becomes "77°F".
 /// </summary>
 private string FormatTemperatureSetting(double celsius) { string unit = (TemperatureUnitCombo?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "C"; return string.Equals(unit, "F", StringComparison.OrdinalIgnoreCase) ? $"{celsius * 9 / 5 + 32:0}°F" : $"{celsius:0}°C"; }
 /// <summary>
 /// Clock switches to GHz at 1000 MHz, so 1500 gives "1.50 GHz" and 999 gives "999 MHz". FormatRate
 /// clamps negative rates to zero before formatting.
 /// </summary>
 private static string Clock(float value) => value >= 1000f ? $"{value / 1000f:0.00} GHz" : $"{value:0} MHz"; private string FormatRate(float value) => FormatBytesPerSecond(Math.Max(0, (double)value));

        /// <summary>
        /// Counts the processor-core entries reported by the Win32 logical processor query and
        /// returns 0 whenever the count cannot be obtained.
        /// </summary>
        private static int GetPhysicalCoreCountFromEnvironment()
        {
            try
            {
                uint length = 0;
                // The first call passes no buffer only to learn the required byte length.
                GetLogicalProcessorInformation(IntPtr.Zero, ref length);
                if (length == 0)
                {
                    return 0;
                }

                IntPtr buffer = Marshal.AllocHGlobal((int)length);
                try
                {
                    if (!GetLogicalProcessorInformation(buffer, ref length))
                    {
                        return 0;
                    }

                    int structureSize = Marshal.SizeOf<SystemLogicalProcessorInformation>();
                    int physicalCores = 0;
                    // Stops before any trailing partial structure, so reads never run past the
                    // buffer.
                    for (int offset = 0; offset + structureSize <= length; offset += structureSize)
                    {
                        SystemLogicalProcessorInformation entry = Marshal.PtrToStructure<SystemLogicalProcessorInformation>(buffer + offset);
                        if (entry.Relationship == LogicalProcessorRelationship.RelationProcessorCore)
                        {
                            physicalCores++;
                        }
                    }

                    return physicalCores;
                }
                finally
                {
                    // The unmanaged buffer is freed even when marshalling throws.
                    Marshal.FreeHGlobal(buffer);
                }
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// An integer value is returned as is, a value of any other type yields 1, and a missing
        /// key, a missing value or an exception yields null.
        /// </summary>
        private static int? ReadRegistryInt(string subKey, string valueName) { try { using RegistryKey? k = Registry.LocalMachine.OpenSubKey(subKey); var v = k?.GetValue(valueName); return v is int i ? i : v is null ? null : 1; } catch { return null; } }
        private static string? ReadRegistryString(string subKey, string valueName) { try { using RegistryKey? k = Registry.LocalMachine.OpenSubKey(subKey); return k?.GetValue(valueName)?.ToString(); } catch { return null; } }
        /// <summary>
        /// Six labels are spaced a fifth of the range apart, from oldest to now. With 300 seconds,
        /// label 0 shows 300 s ago and label 5 shows now, with seconds. Up to 6 hours shows HH:mm,
        /// and longer ranges add day and month.
        /// </summary>
        private void UpdateActivityTimeLabels() { DateTime now = DateTime.Now; TextBlock[] labels = { ActivityTime0, ActivityTime1, ActivityTime2, ActivityTime3, ActivityTime4, ActivityTime5 }; for (int i=0;i<labels.Length;i++) { double secondsAgo = _activityRangeSeconds - (i*(_activityRangeSeconds/5.0)); var t = now.AddSeconds(-secondsAgo); labels[i].Text = _activityRangeSeconds <= 300 ? t.ToString("HH:mm:ss") : _activityRangeSeconds <= 21600 ? t.ToString("HH:mm") : t.ToString("dd MMM HH:mm"); } }
 private static double Clamp(double value) => Math.Max(0, Math.Min(100, value));
        private static Geometry MakeSparkline(SampleHistory source)
        {
            // Takes up to the last 40 samples and applies a trailing three-point moving average.
            double[] samples = source.GetLast(40);
            if (samples.Length < 2) return Geometry.Empty;
            double[] smoothed = new double[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                int start = Math.Max(0, i - 2);
                smoothed[i] = samples.Skip(start).Take(i - start + 1).Average();
            }
            double actualMin = smoothed.Min();
            double actualMax = smoothed.Max();
            // The vertical window is at least 20 units wide, centred on the data, then shifted
            // into 0..100. For data 5..10 the centre is 7.5 and the window is -2.5..17.5, which
            // shifts to 0..20.
            double visualRange = Math.Max(20, actualMax - actualMin);
            double visualCenter = (actualMax + actualMin) / 2;
            double minimum = visualCenter - (visualRange / 2);
            double maximum = visualCenter + (visualRange / 2);
            if (minimum < 0) { maximum -= minimum; minimum = 0; }
            if (maximum > 100) { minimum -= maximum - 100; maximum = 100; }
            minimum = Math.Max(0, minimum);
            // Guards the division below against a zero or negative span.
            if (maximum <= minimum) maximum = Math.Min(100, minimum + 20);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext c = geometry.Open())
            {
                for (int i = 0; i < smoothed.Length; i++)
                {
                    double x = smoothed.Length == 1 ? 190 : i * 190.0 / (smoothed.Length - 1);
                    double normalized = Math.Clamp((smoothed[i] - minimum) / (maximum - minimum), 0, 1);
                    // Maps values into y 5..30 with higher values drawn nearer the top, and x
                    // spans 0..190.
                    double y = 5 + (1 - normalized) * 25;
                    Point p = new(x, y);
                    if (i == 0) c.BeginFigure(p, false, false); else c.LineTo(p, true, false);
                }
            }
            // Freezing makes the geometry read-only, so WPF can share it without tracking changes.
            geometry.Freeze();
            return geometry;
        }
        private static Geometry MakeActivityGraph(SampleHistory source, bool autoScale, int expectedSamples)
        {
            if (source.Count == 0 || expectedSamples <= 0) return Geometry.Empty;
            double[] values = source.GetAveragedTail(expectedSamples, 720, out int endIndex);
            if (values.Length == 0) return Geometry.Empty;
            double max = 100;
            // Autoscale uses the tail's peak with a floor of 1; otherwise the scale is a fixed
            // 100.
            if (autoScale) max = Math.Max(1, values.Max());
            int firstIndex = Math.Max(0, endIndex - values.Length);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext c = geometry.Open())
            {
                for (int i = 0; i < values.Length; i++)
                {
                    int pointIndex = firstIndex + i;
                    // x uses each point's absolute index against endIndex - 1, so the last point
                    // lands at 900. With endIndex 10 and four values, indices 6..9 give x
                    // 600..900, and a short history covers only the right side.
                    double x = endIndex <= 1 ? 900 : pointIndex * 900.0 / (endIndex - 1);
                    double y = 190 - (Math.Clamp(values[i] / max, 0, 1) * 190);
                    Point p = new(x, y);
                    if (i == 0) c.BeginFigure(p, false, false); else c.LineTo(p, true, false);
                }
            }
            geometry.Freeze(); return geometry;
        }
        private static Geometry MakeGraph(SampleHistory source, bool autoScale, double width = 900, double height = 190, int samples = 0)
        {
            if (source.Count == 0) return Geometry.Empty;
            // A samples value of 0 requests the whole history. Points are spread evenly across the
            // full width, unlike the activity graph.
            double[] values = source.GetAveragedTail(samples > 0 ? samples : source.Count, 720, out _);
            double max = 100;
            if (autoScale) max = Math.Max(1, values.Max());
            var geometry = new StreamGeometry();
            using (StreamGeometryContext c = geometry.Open())
            {
                for (int i = 0; i < values.Length; i++)
                {
                    double x = values.Length == 1 ? width : i * width / (values.Length - 1);
                    double y = height - (Math.Clamp(values[i] / max, 0, 1) * height);
                    Point p = new(x, y);
                    if (i == 0) c.BeginFigure(p, false, false); else c.LineTo(p, true, false);
                }
            }
            geometry.Freeze(); return geometry;
        }
        /// <summary>
        /// The Polish strings are chosen only when the language is exactly "pl-PL". The overlay
        /// view gets a bulleted, upper-cased status. Companion views that are null are skipped.
        /// </summary>
        private void SetServiceState(bool connected, string text) { ServiceStatusText.Text=text; ServiceStatusDot.Fill=connected ? ThemeBrush("Success") : ThemeBrush("Danger"); foreach(CompanionModeUi ui in new[]{_compactModeUi,_overlayModeUi}){ if(ui!=null){ ui.StatusText.Text=connected ? (ui.IsOverlay ? "  •  "+(_language=="pl-PL" ? "NAKŁADKA NA ŻYWO" : "LIVE OVERLAY") : (_language=="pl-PL" ? "Usługa sprzętowa • na żywo" : "Hardware service • live")) : (ui.IsOverlay ? "  •  "+text.ToUpperInvariant() : text); SetThemeResource(ui.StatusDot, Shape.FillProperty, connected ? "Success" : "Danger"); } } }
}
