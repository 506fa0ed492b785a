/*
 * Builds the Users view and the Network panel of the main window, and handles the
 * drive-optimisation and storage-refresh buttons. For the Users view, CaptureUsersRows resolves
 * each running process's owner through Win32 token and SID calls, drops service identities, and
 * groups processes into per-owner rows; ApplyUsersRows then binds those rows and totals to named
 * controls. For the Network panel, RefreshNetwork picks one adapter and turns byte-counter deltas
 * into rates. It does this against previous-sample fields that persist between calls, and keeps
 * rolling histories for the peak readouts. It also starts a fire-and-forget gateway ping, whose
 * cached result the next refresh shows only while fresh. SetNetworkUnavailable is the shared
 * fallback when no adapter qualifies or any step throws.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using BridaTec.Core;

namespace BridaTec.App
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns one UserRow per distinct owner, with signedInText copied unchanged into every
        /// row. Owner names are compared case-insensitively, so "PC\Alice" and "pc\alice" fall into
        /// the same row.
        /// </summary>
        private static List<UserRow> CaptureUsersRows(string signedInText)
        {
            var grouped = new Dictionary<string, List<UserProcessRow>>(StringComparer.OrdinalIgnoreCase);

            // Every Process from the snapshot is disposed in the finally block, including those
            // skipped by continue or by the catch.
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    var owner = TryGetProcessOwner(process);
                    // A null owner means the token could not be opened or the account lookup
                    // failed. Such processes are skipped in the same way as the service accounts
                    // filtered by IsServiceIdentity.
                    if (string.IsNullOrWhiteSpace(owner) || IsServiceIdentity(owner))
                    {
                        continue;
                    }

                    // The working set is read once so that the formatted text and the raw byte
                    // count stored in the row cannot disagree.
                    var memory = process.WorkingSet64;
                    var row = new UserProcessRow(
                        process.ProcessName,
                        process.Id,
                        FormatStorageBytes(memory),
                        memory,
                        process.Threads.Count);

                    if (!grouped.TryGetValue(owner, out var items))
                    {
                        items = new List<UserProcessRow>();
                        grouped[owner] = items;
                    }

                    items.Add(row);
                }
                catch
                {
                    // Access denied or process exited - ignore
                }
                finally
                {
                    process.Dispose();
                }
            }

            // Owners are sorted alphabetically. Within an owner, processes are ordered by largest
            // working set first, with ties broken by name. The owner's memory is the sum of its
            // processes, e.g. 300 MB plus 200 MB gives a row total of 500 MB.
            return grouped
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g =>
                {
                    var processes = g.Value
                        .OrderByDescending(p => p.MemoryBytes)
                        .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                        .ToList();
                    var totalMemory = processes.Sum(p => p.MemoryBytes);
                    return new UserRow(
                        g.Key,
                        signedInText,
                        processes.Count,
                        FormatStorageBytes(totalMemory),
                        totalMemory,
                        processes
                    );
                })
                .ToList();
        }

        /// <summary>
        /// Each control is looked up by name and silently skipped if it is missing or of another
        /// type. The header counts are recomputed from the rows: the process count sums
        /// ProcessCount and the memory total sums MemoryBytes across owners.
        /// </summary>
        private void ApplyUsersRows(IReadOnlyList<UserRow> rows)
        {
            if (FindName("UsersList") is ItemsControl usersList)
            {
                usersList.ItemsSource = rows;
            }

            if (FindName("UsersEmptyState") is Border emptyState)
            {
                // The empty-state border is shown only when no owner survived filtering.
                emptyState.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            if (FindName("UsersCountText") is TextBlock usersCount)
            {
                usersCount.Text = rows.Count.ToString();
            }

            if (FindName("UsersProcessCountText") is TextBlock processCount)
            {
                processCount.Text = rows.Sum(r => r.ProcessCount).ToString();
            }

            if (FindName("UsersMemoryText") is TextBlock usersMemory)
            {
                usersMemory.Text = FormatStorageBytes(rows.Sum(r => r.MemoryBytes));
            }
        }

        /// <summary>
        /// The upper-cased owner is searched anywhere for the three NT AUTHORITY service accounts.
        /// The part after the last backslash is checked for the DWM- and UMFD- prefixes, e.g.
        /// "Window Manager\DWM-1" yields "DWM-1" and returns true. Without a backslash, the whole
        /// string is used as the name.
        /// </summary>
        private static bool IsServiceIdentity(string owner)
        {
            var upper = owner.ToUpperInvariant();
            var slash = upper.LastIndexOf('\\');
            var name = slash >= 0 ? upper[(slash + 1)..] : upper;

            return upper.Contains("NT AUTHORITY\\SYSTEM")
                || upper.Contains("NT AUTHORITY\\LOCAL SERVICE")
                || upper.Contains("NT AUTHORITY\\NETWORK SERVICE")
                || name.StartsWith("DWM-", StringComparison.Ordinal)
                || name.StartsWith("UMFD-", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns "DOMAIN\name", or only the name when the domain comes back empty, and null when
        /// any Win32 step fails. Exceptions from reading process.Handle are not caught here; they
        /// reach the caller's catch, which skips the process.
        /// </summary>
        private static string? TryGetProcessOwner(Process process)
        {
            const uint tokenQuery = 0x0008;
            const int tokenUser = 1;

            if (!OpenProcessToken(process.Handle, tokenQuery, out var tokenHandle))
            {
                return null;
            }

            try
            {
                // This first call passes no buffer and only reports the required size, so its
                // return value is ignored. The second call fills the buffer that was allocated to
                // that size.
                GetTokenInformation(tokenHandle, tokenUser, IntPtr.Zero, 0, out int tokenInfoLength);
                if (tokenInfoLength <= 0) return null;

                // The buffer is freed in the inner finally, including on the early null return
                // below. Freeing happens only after LookupAccountSid, because the SID pointer read
                // from the TokenUser structure points into this buffer.
                var tokenInfo = Marshal.AllocHGlobal(tokenInfoLength);
                try
                {
                    if (!GetTokenInformation(tokenHandle, tokenUser, tokenInfo, tokenInfoLength, out _))
                    {
                        return null;
                    }

                    var tokenUserStruct = Marshal.PtrToStructure<TokenUser>(tokenInfo);

                    uint nameLength = 0;
                    uint domainLength = 0;
                    // This sizing call writes the needed name and domain lengths, which then set
                    // the StringBuilder capacities for the real lookup.
                    LookupAccountSid(null, tokenUserStruct.User.Sid, null, ref nameLength, null, ref domainLength, out _);

                    var name = new System.Text.StringBuilder((int)nameLength);
                    var domain = new System.Text.StringBuilder((int)domainLength);
                    if (!LookupAccountSid(null, tokenUserStruct.User.Sid, name, ref nameLength, domain, ref domainLength, out _))
                    {
                        return null;
                    }

                    var domainPart = domain.ToString();
                    var namePart = name.ToString();
                    return string.IsNullOrWhiteSpace(domainPart) ? namePart : $"{domainPart}\\{namePart}";
                }
                finally
                {
                    Marshal.FreeHGlobal(tokenInfo);
                }
            }
            finally
            {
                // The token handle is closed on every path once OpenProcessToken has succeeded,
                // including the null returns inside.
                CloseHandle(tokenHandle);
            }
        }

        private void RefreshNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshNetwork();
        }

        private void RefreshNetwork()
        {
            // Refreshing is skipped before the window is loaded or when any of the four rate and
            // peak text blocks is absent. Later labels are accessed directly by field.
            if (!IsLoaded ||
                FindName("NetworkDownloadText") is not TextBlock downloadText ||
                FindName("NetworkUploadText") is not TextBlock uploadText ||
                FindName("NetworkDownloadPeakText") is not TextBlock downloadPeakText ||
                FindName("NetworkUploadPeakText") is not TextBlock uploadPeakText)
            {
                return;
            }

            try
            {
                // Candidates are adapters that are up, not loopback or tunnel, and whose IPv4
                // statistics could be read. Those with an IPv4 gateway come first, then the
                // highest link speed. So a Wi-Fi adapter with a gateway wins over a 1 Gbps
                // Ethernet adapter without one.
                var adapter = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .Select(n => new
                    {
                        Adapter = n,
                        Properties = SafeIpProperties(n),
                        Stats = SafeIpv4Stats(n)
                    })
                    .Where(x => x.Stats is not null)
                    .OrderByDescending(x => x.Properties?.GatewayAddresses.Any(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) == true)
                    .ThenByDescending(x => x.Adapter.Speed)
                    .FirstOrDefault();

                if (adapter is null || adapter.Stats is null)
                {
                    SetNetworkUnavailable();
                    return;
                }

                var now = DateTime.UtcNow;
                // Elapsed time is floored at 0.1 s so that two refreshes in quick succession do
                // not divide by a near-zero interval. For example, 5,000,000 new bytes over 2 s
                // gives 2,500,000 B/s.
                var elapsedSeconds = Math.Max(0.100, (now - _networkPreviousSample).TotalSeconds);
                var received = adapter.Stats.BytesReceived;
                var sent = adapter.Stats.BytesSent;
                var adapterChanged = !string.Equals(_networkAdapterId, adapter.Adapter.Id, StringComparison.Ordinal);
                // A rate is reported as 0 on the first sample (previous counter still 0) and after
                // switching adapters, rather than subtracting unrelated counters. A negative
                // delta, such as after a counter reset, is clamped to 0.
                var downloadBytesPerSecond = !adapterChanged && _networkPreviousReceived > 0 ? Math.Max(0, (received - _networkPreviousReceived) / elapsedSeconds) : 0;
                var uploadBytesPerSecond = !adapterChanged && _networkPreviousSent > 0 ? Math.Max(0, (sent - _networkPreviousSent) / elapsedSeconds) : 0;
                // The baseline is stored before the UI is updated, so the next refresh measures
                // from this sample even if a later label assignment throws.
                _networkAdapterId = adapter.Adapter.Id;
                _networkPreviousReceived = received;
                _networkPreviousSent = sent;
                _networkPreviousSample = now;

                PushNetworkSample(_networkDownloadHistory, downloadBytesPerSecond);
                PushNetworkSample(_networkUploadHistory, uploadBytesPerSecond);

                downloadText.Text = FormatBytesPerSecond(downloadBytesPerSecond);
                uploadText.Text = FormatBytesPerSecond(uploadBytesPerSecond);
                var peakWord = _language == "pl-PL" ? "Szczyt" : "Peak";
                // Peaks are the maximum over the retained history of up to 120 samples.
                // DefaultIfEmpty keeps Max from throwing on an empty queue.
                downloadPeakText.Text = peakWord + ": " + FormatBytesPerSecond(_networkDownloadHistory.DefaultIfEmpty(0).Max());
                uploadPeakText.Text = peakWord + ": " + FormatBytesPerSecond(_networkUploadHistory.DefaultIfEmpty(0).Max());
                NetworkSessionDownloadPeakText.Text = FormatBytesPerSecond(_networkDownloadHistory.DefaultIfEmpty(0).Max());
                NetworkSessionUploadPeakText.Text = FormatBytesPerSecond(_networkUploadHistory.DefaultIfEmpty(0).Max());

                NetworkAdapterNameText.Text = adapter.Adapter.Name;
                NetworkAdapterDescriptionText.Text = adapter.Adapter.Description;

                PerfAdapterShortText.Text = adapter.Adapter.Name;
                PerfNetworkHardwareText.Text = _language == "pl-PL" ? "Sieć: " + adapter.Adapter.Name : "Network: " + adapter.Adapter.Name;
                NetworkTypeText.Text = FriendlyNetworkType(adapter.Adapter.NetworkInterfaceType);
                // NetworkInterface.Speed is in bits per second, so 100,000,000 displays as "100
                // Mbps". Zero or unknown speed shows "--".
                NetworkLinkSpeedText.Text = adapter.Adapter.Speed > 0
                    ? $"{adapter.Adapter.Speed / 1_000_000.0:0.#} Mbps"
                    : "--";
                NetworkTotalReceivedText.Text = FormatNetworkTotal(adapter.Stats.BytesReceived);
                NetworkTotalSentText.Text = FormatNetworkTotal(adapter.Stats.BytesSent);

                // Overview metric cards
                NetTotalDownDetail.Text = FormatNetworkTotal(adapter.Stats.BytesReceived);
                NetTotalUpDetail.Text = FormatNetworkTotal(adapter.Stats.BytesSent);

                // Only the first IPv4 unicast, gateway and DNS addresses are shown, each falling
                // back to "--" when the adapter has none.
                var ipv4 = adapter.Properties?.UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.Address.ToString();
                var gateway = adapter.Properties?.GatewayAddresses
                    .FirstOrDefault(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.Address.ToString();
                var dns = adapter.Properties?.DnsAddresses
                    .FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString();
                NetworkIpv4Text.Text = ipv4 ?? "--";
                NetworkGatewayText.Text = gateway ?? "--";
                NetworkDnsText.Text = dns ?? "--";

                // The probe is queued before the freshness check, so this refresh shows only a
                // result from an earlier probe. That result counts only if it is for the same
                // gateway, at most 10 seconds old and non-negative, since −1 marks unknown or
                // failed.
                QueueNetworkLatencyProbe(gateway);
                var latencyFresh = !string.IsNullOrWhiteSpace(gateway) &&
                    string.Equals(gateway, _networkLatencyGateway, StringComparison.OrdinalIgnoreCase) &&
                    DateTime.UtcNow - _networkLatencyAtUtc <= TimeSpan.FromSeconds(10) &&
                    _networkLatencyMs >= 0;
                NetLatencyDetail.Text = latencyFresh ? $"{_networkLatencyMs} ms" : "--";
            }
            catch
            {
                SetNetworkUnavailable();
            }
        }

        /// <summary>
        /// Without a gateway, the cached latency is cleared and no probe runs. A new gateway also
        /// clears the cache. Only one probe may be in flight, and the same gateway is re-probed
        /// only after 3 seconds have passed since its last result. The returned task is
        /// deliberately discarded.
        /// </summary>
        private void QueueNetworkLatencyProbe(string? gateway)
        {
            if (string.IsNullOrWhiteSpace(gateway))
            {
                _networkLatencyGateway = null;
                _networkLatencyMs = -1;
                _networkLatencyAtUtc = DateTime.MinValue;
                return;
            }

            var gatewayChanged = !string.Equals(_networkLatencyGateway, gateway, StringComparison.OrdinalIgnoreCase);
            if (gatewayChanged)
            {
                _networkLatencyGateway = gateway;
                _networkLatencyMs = -1;
                _networkLatencyAtUtc = DateTime.MinValue;
            }

            if (_networkLatencyProbeInProgress || (!gatewayChanged && DateTime.UtcNow - _networkLatencyAtUtc < TimeSpan.FromSeconds(3)))
            {
                return;
            }

            _networkLatencyProbeInProgress = true;
            _ = ProbeNetworkLatencyAsync(gateway);
        }

        private async Task ProbeNetworkLatencyAsync(string gateway)
        {
            try
            {
                using var ping = new Ping();
                // Waits at most 900 ms. If the gateway changed while awaiting, the result is
                // dropped so it cannot overwrite state that now belongs to another gateway; the
                // in-progress flag still clears in finally.
                var reply = await ping.SendPingAsync(gateway, 900);
                if (!string.Equals(gateway, _networkLatencyGateway, StringComparison.OrdinalIgnoreCase)) return;

                // A non-success reply stores −1 but still stamps the time, so the next attempt
                // waits the 3-second throttle.
                _networkLatencyMs = reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
                _networkLatencyAtUtc = DateTime.UtcNow;

                if (FindName("NetLatencyDetail") is TextBlock latencyText)
                {
                    latencyText.Text = _networkLatencyMs >= 0 ? $"{_networkLatencyMs} ms" : "--";
                }
            }
            catch
            {
                // An exception is recorded like a failed reply, but only if the gateway is still
                // the current one.
                if (string.Equals(gateway, _networkLatencyGateway, StringComparison.OrdinalIgnoreCase))
                {
                    _networkLatencyMs = -1;
                    _networkLatencyAtUtc = DateTime.UtcNow;
                }
            }
            finally
            {
                _networkLatencyProbeInProgress = false;
            }
        }

        private static IPInterfaceProperties? SafeIpProperties(NetworkInterface adapter)
        {
            // Read failures become null; a null from SafeIpv4Stats removes the adapter from the
            // candidates in RefreshNetwork.
            try { return adapter.GetIPProperties(); } catch { return null; }
        }

        private static IPv4InterfaceStatistics? SafeIpv4Stats(NetworkInterface adapter)
        {
            try { return adapter.GetIPv4Statistics(); } catch { return null; }
        }

        private static void PushNetworkSample(Queue<double> history, double value)
        {
            // Keeps only the 120 newest samples, which is the window the peak readouts are
            // computed over.
            history.Enqueue(value);
            while (history.Count > 120) history.Dequeue();
        }

        /// <summary>
        /// Types not listed here display their enum name unchanged.
        /// </summary>
        private static string FriendlyNetworkType(NetworkInterfaceType type) => type switch
        {
            NetworkInterfaceType.Wireless80211 => "Wi-Fi",
            NetworkInterfaceType.Ethernet => "Ethernet",
            NetworkInterfaceType.GigabitEthernet => "Gigabit Ethernet",
            NetworkInterfaceType.FastEthernetFx => "Fast Ethernet",
            NetworkInterfaceType.FastEthernetT => "Fast Ethernet",
            _ => type.ToString()
        };

        private static string FormatNetworkTotal(long bytes)
        {
            // Negative counts show "--". Units are binary: 1,610,612,736 bytes gives "1.5 GB" and
            // 1,536 bytes gives "1.5 KB".
            if (bytes < 0) return "--";
            const double KB = 1024;
            const double MB = 1024 * 1024;
            const double GB = 1024 * 1024 * 1024;
            const double TB = 1024.0 * 1024 * 1024 * 1024;
            if (bytes >= TB) return $"{bytes / TB:0.##} TB";
            if (bytes >= GB) return $"{bytes / GB:0.##} GB";
            if (bytes >= MB) return $"{bytes / MB:0.#} MB";
            if (bytes >= KB) return $"{bytes / KB:0.#} KB";
            return $"{bytes} B";
        }

        private string FormatBytesPerSecond(double bytes)
        {
            // Negative rates are clamped to 0. The combo item's Tag forces KB/s or MB/s; anything
            // else, including a missing combo or selection, falls through to automatic scaling.
            // For example, 1,572,864 B/s shows as "1.5 MB/s".
            bytes = Math.Max(0, bytes);
            var selectedUnit = (DataRateUnitCombo?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Auto";
            if (string.Equals(selectedUnit, "KB", StringComparison.OrdinalIgnoreCase)) return $"{bytes / 1024:0.##} KB/s";
            if (string.Equals(selectedUnit, "MB", StringComparison.OrdinalIgnoreCase)) return $"{bytes / (1024 * 1024):0.##} MB/s";

            const double KB = 1024;
            const double MB = 1024 * 1024;
            const double GB = 1024 * 1024 * 1024;
            if (bytes >= GB) return $"{bytes / GB:0.##} GB/s";
            if (bytes >= MB) return $"{bytes / MB:0.##} MB/s";
            if (bytes >= KB) return $"{bytes / KB:0.##} KB/s";
            return $"{bytes:0} B/s";
        }

        /// <summary>
        /// Resets every network label and clears the cached latency, so the next gateway starts as
        /// unknown. The rate histories and previous counters are left untouched.
        /// </summary>
        private void SetNetworkUnavailable()
        {
            NetworkDownloadText.Text = FormatBytesPerSecond(0);
            NetworkUploadText.Text = FormatBytesPerSecond(0);
            NetworkAdapterNameText.Text = _language == "pl-PL" ? "Brak aktywnej karty" : "No active adapter";
            NetworkAdapterDescriptionText.Text = _language == "pl-PL" ? "BridaTec nie znalazł aktywnego interfejsu sieciowego." : "BridaTec could not find an active network interface.";
            NetworkTypeText.Text = NetworkLinkSpeedText.Text = NetworkIpv4Text.Text = NetworkGatewayText.Text = NetworkDnsText.Text = "--";
            NetworkTotalReceivedText.Text = NetworkTotalSentText.Text = "--";

            NetTotalDownDetail.Text = NetTotalUpDetail.Text = NetLatencyDetail.Text = "--";

            PerfAdapterShortText.Text = "N/A";
            PerfNetworkHardwareText.Text = _language == "pl-PL" ? "Sieć: niedostępna" : "Network: unavailable";

            _networkLatencyGateway = null;
            _networkLatencyMs = -1;
            _networkLatencyAtUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Opens the system Optimize Drives tool only after confirmation, launching it through the
        /// shell. If the launch throws, the exception message is shown in the same confirm dialog,
        /// whose result is ignored.
        /// </summary>
        private void OptimizeDrivesButton_Click(object sender, RoutedEventArgs e)
        {
            var isPl = string.Equals(_language, "pl-PL", StringComparison.OrdinalIgnoreCase);
            var title = isPl ? "Optymalizuj dyski" : "Optimise drives";
            var message = isPl
                ? "BridaTec otworzy systemowe narzędzie Optymalizuj dyski. Windows automatycznie dobierze odpowiednią metodę dla każdego typu dysku. Operacja może potrwać kilka minut. Kontynuować?"
                : "BridaTec will open Windows Optimize Drives. Windows will automatically choose the appropriate optimisation for each drive type. The operation can take several minutes. Continue?";

            if (!ShowSysConfirm(title, message, isPl ? "Kontynuuj" : "Continue", isPl ? "Anuluj" : "Cancel")) return;

            try
            {
                Process.Start(new ProcessStartInfo { FileName = "dfrgui.exe", UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowSysConfirm(isPl ? "Nie można otworzyć narzędzia" : "Unable to open tool",
                    isPl ? "Nie udało się otworzyć narzędzia Optymalizuj dyski.\n\n" + ex.Message
                         : "Windows Optimize Drives could not be opened.\n\n" + ex.Message,
                    "OK", isPl ? "Zamknij" : "Close");
            }
        }

        /// <summary>
        /// Delegates to RefreshStorage.
        /// </summary>
        private void RefreshStorageButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshStorage();
        }
    }
}
