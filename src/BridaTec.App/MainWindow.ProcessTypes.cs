/*
 * Defines the value types and bindable row the main window uses for frame-rate, memory and process
 * readings, plus a refresh step that chains sensor and network updates. ProcessData and
 * ProcessSnapshot are immutable values; ProcessRow wraps one ProcessData for UI binding and takes
 * later readings through Update, raising change events. RefreshSensorsAndNetwork awaits the sensor
 * refresh, then refreshes network data only if the window is showing one of three sections.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace BridaTec.App
{
    public partial class MainWindow : Window
    {
        private sealed record FpsSnapshot(double? CurrentFps, double? OnePercentLow, string ProcessName);

        /// <summary>
        /// Fields are marshaled in declaration order, so their order and types must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private sealed class MemoryStatusEx
        {
            /// <summary>
            /// Each new instance stores its own marshaled size here at construction.
            /// </summary>
            public uint Length = (uint)Marshal.SizeOf<MemoryStatusEx>();
            public uint MemoryLoad;
            public ulong TotalPhysical;
            public ulong AvailablePhysical;
            public ulong TotalPageFile;
            public ulong AvailablePageFile;
            public ulong TotalVirtual;
            public ulong AvailableVirtual;
            public ulong AvailableExtendedVirtual;
        }

        private sealed record ProcessData(string Name, int Pid, double Cpu, double MemoryMb, int Threads);

        private sealed record ProcessSnapshot(List<ProcessData> Rows);

        private sealed class ProcessRow : INotifyPropertyChanged
        {
            private bool _isChecked;

            public int Pid { get; private set; }
            public double Cpu { get; private set; }
            public double MemoryMb { get; private set; }
            public int Threads { get; private set; }

            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    // Returning early on an unchanged value avoids raising a notification that
                    // would make bindings re-read the same state.
                    if (_isChecked == value)
                    {
                        return;
                    }
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }

            public string Name { get; private set; } = "";

            public ProcessRow(ProcessData data)
            {
                Update(data);
            }

            /// <summary>
            /// IsChecked is left untouched here, so a checked row stays checked when new readings
            /// are copied into the same object.
            /// </summary>
            public void Update(ProcessData data)
            {
                Name = data.Name;
                Pid = data.Pid;
                Cpu = data.Cpu;
                MemoryMb = data.MemoryMb;
                Threads = data.Threads;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Cpu)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MemoryMb)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Threads)));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private async void RefreshSensorsAndNetwork()
        {
            UpdateLocalizedClock();
            // Network work starts only after the sensor refresh has finished.
            await RefreshSensorsAsync();

            // A hidden or minimized window makes all three flags false, so the network refresh is
            // skipped.
            bool isActive = IsVisible && WindowState != WindowState.Minimized;
            // The section is found by name at runtime; if it is missing or not a ScrollViewer,
            // this flag is false.
            bool networkVisible = isActive
                && FindName("NetworkSection") is ScrollViewer networkSection
                && networkSection.Visibility == Visibility.Visible;
            bool performanceVisible = isActive
                && PerformanceSection != null
                && PerformanceSection.Visibility == Visibility.Visible;
            bool dashboardVisible = isActive && DashboardContent.Visibility == Visibility.Visible;

            if (networkVisible | performanceVisible | dashboardVisible)
            {
                RefreshNetwork();
            }
        }
    }
}
