using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    // ===== STORAGE =====

    private void RefreshStorage()
    {
        var rows = new List<StorageDriveRow>();

        foreach (var drive in DriveInfo.GetDrives())
        {
            // Per-drive try, so a drive that fails while being read is skipped and the rest are
            // still listed.
            try
            {
                // Size properties throw on a drive that is not ready, such as an empty optical
                // drive.
                if (!drive.IsReady) continue;

                var total = drive.TotalSize;
                // AvailableFreeSpace honours per-user quotas, so space the user cannot reach
                // counts as used. Example: 500 GB total, 120 GB free gives 380 GB used and 76.0%.
                var free  = drive.AvailableFreeSpace;
                var used  = Math.Max(0L, total - free);
                // A zero-size drive shows 0% instead of dividing by zero.
                var pct   = total > 0 ? used * 100.0 / total : 0;

                var volumeLabel = string.IsNullOrWhiteSpace(drive.VolumeLabel)
                    ? LocalizeLiteral("Local Disk")
                    : drive.VolumeLabel.Trim();

                // Types without a label use the enum name, which still passes through
                // LocalizeLiteral.
                string typeLabel = drive.DriveType switch
                {
                    DriveType.Fixed     => "Fixed drive",
                    DriveType.Removable => "Removable drive",
                    DriveType.Network   => "Network drive",
                    DriveType.CDRom     => "Optical drive",
                    DriveType.Ram       => "RAM drive",
                    _                   => drive.DriveType.ToString()
                };
                typeLabel = LocalizeLiteral(typeLabel);

                // "C:\" is shown as "C:"; the bar width scales the percentage to 0–850, so 76%
                // gives 646.
                rows.Add(new StorageDriveRow(
                    drive.Name.TrimEnd('\\') + "  " + volumeLabel,
                    typeLabel + "  •  " + drive.DriveFormat,
                    $"{pct:0.0}%",
                    FormatStorageBytes(used) + " / " + FormatStorageBytes(total),
                    FormatStorageBytes(used),
                    FormatStorageBytes(free),
                    FormatStorageBytes(total),
                    Math.Clamp(pct / 100.0 * 850, 0, 850),
                    total,
                    free
                ));
            }
            catch { }
        }

        // Case-insensitive ordering keeps the list order stable between refreshes.
        rows = rows.OrderBy(r => r.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();

        StorageDriveList.ItemsSource = rows;
        StorageEmptyState.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        StorageDriveCountText.Text = rows.Count.ToString();

        // Summed as decimal so many large drives cannot overflow a long.
        decimal totalBytes = rows.Sum(r => (decimal)r.TotalBytes);
        decimal freeBytes  = rows.Sum(r => (decimal)r.FreeBytes);

        StorageTotalCapacityText.Text = FormatStorageBytes(totalBytes);
        StorageTotalFreeText.Text     = FormatStorageBytes(freeBytes);
    }

    /// <summary>
    /// Steps by 1024 and stops at PB. B, KB and MB are whole numbers, larger units keep one
    /// optional decimal: 1536 gives "2 KB", 5,905,580,032 gives "5.5 GB". Negative input shows "0
    /// B".
    /// </summary>
    private static string FormatStorageBytes(decimal bytes)
    {
        string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB" };

        decimal value = Math.Max(0m, bytes);
        int index = 0;

        while (value >= 1024m && index < suffixes.Length - 1)
        {
            value /= 1024m;
            index++;
        }

        return index <= 2
            ? $"{value:0} {suffixes[index]}"
            : $"{value:0.#} {suffixes[index]}";
    }

    /// <summary>
    /// A row passes only if its CPU is at or above the threshold and, when a query is typed, its
    /// name or PID contains it; "12" matches PID 1234.
    /// </summary>
    private bool ProcessFilter(object item)
    {
        if (item is not ProcessRow row) return false;

        // The filter can run before the search box exists, in which case no query applies.
        string query = ProcessSearchBox?.Text?.Trim() ?? "";

        if (row.Cpu < _processCpuThreshold) return false;

        if (query.Length != 0 &&
            !row.Name.Contains(query, StringComparison.OrdinalIgnoreCase) &&
            !row.Pid.ToString().Contains(query, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }

    private void ProcessSearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var placeholder = FindName("ProcessSearchPlaceholder") as TextBlock;
        if (placeholder != null && sender is TextBox tb)
            placeholder.Visibility = string.IsNullOrEmpty(tb.Text) ? Visibility.Visible : Visibility.Collapsed;
        _processView?.Refresh();
    }

    private void ProcessThresholdCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An item whose Tag is not a number is ignored, keeping the previous threshold. Invariant
        // culture makes "0.5" parse under any UI culture.
        if (sender is ComboBox combo && combo.SelectedItem is ComboBoxItem item &&
            double.TryParse(item.Tag?.ToString(), NumberStyles.Float,
                            CultureInfo.InvariantCulture, out var threshold))
        {
            SyncComboDisplay(combo);
            _processCpuThreshold = threshold;
            _processView?.Refresh();
        }
    }

    private async void RefreshProcessesButton_Click(object sender, RoutedEventArgs e)
        => await RefreshProcessesAsync();

    // ===== SORT HEADERS =====

    private void ProcessSortHeader_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button btn || btn.Tag is not string column) return;

        // Clicking the active column flips direction; a new column starts with the default set
        // below.
        if (_processSortColumn == column)
            _processSortDescending = !_processSortDescending;
        else
        {
            _processSortColumn = column;
            _processSortDescending = column != "Name"; // desc dla liczb, asc dla nazwy
        }

        ApplyProcessSort();
    }

    private void ApplyProcessSort()
    {
        if (_processView == null) return;
        // Cleared first, otherwise sort descriptions would pile up on each click.
        _processView.SortDescriptions.Clear();

        // Zawsze: zaznaczone (IsChecked) na górze - posortowane też po wybranym sorcie
        _processView.SortDescriptions.Add(
            new SortDescription("IsChecked", ListSortDirection.Descending));

        // An unknown column sorts by Cpu but then shows no arrow, since the arrows test the stored
        // column name.
        string propName = _processSortColumn switch
        {
            "Name"    => "Name",
            "Memory"  => "MemoryMb",
            "Threads" => "Threads",
            _         => "Cpu"
        };

        _processView.SortDescriptions.Add(
            new SortDescription(propName,
                _processSortDescending ? ListSortDirection.Descending : ListSortDirection.Ascending));

        // Strzałki na nagłówkach
        ProcessSortNameArrow.Text    = _processSortColumn == "Name"    ? (_processSortDescending ? "▼" : "▲") : "";
        ProcessSortCpuArrow.Text     = _processSortColumn == "Cpu"     ? (_processSortDescending ? "▼" : "▲") : "";
        ProcessSortMemoryArrow.Text  = _processSortColumn == "Memory"  ? (_processSortDescending ? "▼" : "▲") : "";
        ProcessSortThreadsArrow.Text = _processSortColumn == "Threads" ? (_processSortDescending ? "▼" : "▲") : "";
    }

    // ===== SELECTION =====

    private void ProcessSelectionCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (sender is CheckBox cb &&
            cb.DataContext is ProcessRow row)
        {
            var newVal = cb.IsChecked == true;
            // Only a changed value is written back, so an unchanged checkbox raises no further
            // notification.
            if (row.IsChecked != newVal)
                row.IsChecked = newVal;

            // Selection is tracked by PID; EndSelectedProcessesButton_Click finds its targets
            // through this set.
            if (newVal) _checkedProcessIds.Add(row.Pid);
            else        _checkedProcessIds.Remove(row.Pid);

            UpdateEndSelectedButton();
        }
    }

    private void ProcessRow_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is not ProcessRow row || e.PropertyName != nameof(ProcessRow.IsChecked))
            return;

        if (row.IsChecked) _checkedProcessIds.Add(row.Pid);
        else               _checkedProcessIds.Remove(row.Pid);

        UpdateEndSelectedButton();

        // Przy zmianie zaznaczenia odśwież sorting (zaznaczone na górze)
        _processView?.Refresh();
    }

    private void UpdateEndSelectedButton()
    {
        var btn = FindName("EndSelectedProcessesButton") as Button;
        if (btn == null) return;

        int count = _checkedProcessIds.Count;
        btn.Content = $"{T("EndSelected")} ({count})";
        // With nothing checked the button is disabled.
        btn.IsEnabled = count > 0;
    }

    private async void EndSelectedProcessesButton_Click(object sender, RoutedEventArgs e)
    {
        await EndProcessesAsync(_processRows
            .Where(r => _checkedProcessIds.Contains(r.Pid))
            .ToList());
    }

    private async Task EndProcessesAsync(List<ProcessRow> targetsAll)
    {
        if (targetsAll.Count == 0)
            return;

        // Rozdziel chronione vs zabijalne
        var protectedOnes = targetsAll.Where(IsProtectedProcess).ToList();
        var killable = targetsAll.Where(r => !IsProtectedProcess(r)).ToList();

        // When everything is protected nothing is ended and the selection is left as it was.
        if (killable.Count == 0)
        {
            ShowSysMessage(
                _language == "pl-PL" ? "Chronione procesy" : "Protected processes",
                _language == "pl-PL"
                    ? "Wybrane procesy są chronione przez BridaTec i nie zostaną zakończone."
                    : "The selected processes are protected by BridaTec and will not be ended.",
                "OK");
            return;
        }

        string skipNote = protectedOnes.Count > 0
            ? (_language == "pl-PL"
                ? $"\n\nPominięte zostaną chronione procesy: {protectedOnes.Count}."
                : $"\n\n{protectedOnes.Count} protected process(es) will be skipped.")
            : "";

        string msg = _language == "pl-PL"
            ? $"Zakończyć wybrane procesy ({killable.Count})?\n\nNiezapisana praca w tych aplikacjach może zostać utracona.{skipNote}"
            : $"End {killable.Count} selected process(es)?\n\nUnsaved work in those applications may be lost.{skipNote}";

        // Cancelling returns before any process is touched, keeping the selection.
        if (!ShowSysConfirm(
                _language == "pl-PL" ? "Zakończyć wybrane procesy?" : "End selected processes?",
                msg,
                _language == "pl-PL" ? "Zakończ" : "End",
                _language == "pl-PL" ? "Anuluj" : "Cancel"))
        {
            return;
        }

        int ended = 0;

        foreach (var row in killable)
        {
            try
            {
                using var p = Process.GetProcessById(row.Pid);

                // The PID may now belong to a different process, so it is ended only if the name
                // still matches.
                if (!string.Equals(p.ProcessName, row.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                // false ends only this process, not its child processes.
                p.Kill(false);
                ended++;
            }
            catch
            {
                // proces mógł zakończyć się wcześniej lub system procesu daje access denied
            }

            // Reached after a kill or a caught failure; a name mismatch skips it through continue.
            _checkedProcessIds.Remove(row.Pid);
        }

        // Odznacz wszystko po akcji
        foreach (var row in targetsAll)
            row.IsChecked = false;

        UpdateEndSelectedButton();

        await RefreshProcessesAsync();

        // ended counts only kills that did not throw, so name mismatches also bring up this
        // notice; the dialog result is ignored.
        if (ended < killable.Count)
        {
            ShowSysConfirm(
                _language == "pl-PL" ? "Zakończ wybrane procesy" : "End selected processes",
                _language == "pl-PL"
                    ? $"Zakończono {ended} z {killable.Count} procesów. Część mogła już zostać zamknięta lub system Windows odmówił dostępu."
                    : $"Ended {ended} of {killable.Count} requested process(es). Some may have already closed or Windows may have denied access.",
                "OK",
                _language == "pl-PL" ? "Zamknij" : "Close");
        }
    }

    private void HardwareText_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (sender is not TextBox box || string.IsNullOrWhiteSpace(box.Text) || box.Text.Contains("--"))
            return;

        // Handled only after the guard, so blank text or text containing "--" keeps the default
        // right-click behaviour.
        e.Handled = true;
        string query = box.Text;
        // Only the text after the first colon is used: "Model: ABC-123" becomes "ABC-123"; a
        // trailing colon keeps the whole text.
        int colon = query.IndexOf(':');
        if (colon >= 0 && colon < query.Length - 1)
            query = query.Substring(colon + 1).Trim();

        var menu = new ContextMenu
        {
            Style = (Style)FindResource("SysContextMenuStyle"),
            PlacementTarget = box,
            Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint
        };
        var copyItem = new MenuItem { Header = _language == "pl-PL" ? "Kopiuj" : "Copy", Style = (Style)FindResource("SysMenuItemStyle") };
        // Copies the selected text if any, otherwise the query rather than the full text.
        copyItem.Click += (_, _) => System.Windows.Clipboard.SetText(string.IsNullOrWhiteSpace(box.SelectedText) ? query : box.SelectedText);

        var searchItem = new MenuItem { Header = _language == "pl-PL" ? "Szukaj w przeglądarce" : "Search in browser", Style = (Style)FindResource("SysMenuItemStyle") };
        searchItem.Click += (_, _) =>
        {
            // Escaping keeps spaces and '&' from breaking the URL; a failed browser launch is
            // ignored.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.google.com/search?q=" + Uri.EscapeDataString(query)) { UseShellExecute = true }); } catch {}
        };

        menu.Items.Add(copyItem);
        menu.Items.Add(new Separator { Style = (Style)FindResource("SysMenuSeparatorStyle") });
        menu.Items.Add(searchItem);
        // Each right-click builds a fresh menu that replaces the previous one.
        box.ContextMenu = menu;
        menu.IsOpen = true;
    }



    private void ProcessItem_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (sender is not ListViewItem item || item.DataContext is not ProcessRow row)
            return;

        // Selects the row under the pointer so the menu's target is visibly highlighted.
        item.IsSelected = true;

        var menu = new ContextMenu
        {
            Style = (Style)FindResource("SysContextMenuStyle")
        };

        var detailsItem = new MenuItem
        {
            Header = _language == "pl-PL" ? "Wyświetl szczegóły" : "View details",
            Tag = row,
            Style = (Style)FindResource("SysMenuItemStyle")
        };
        detailsItem.Click += ProcessDetailsMenuItem_Click;

        // Protected processes get a disabled item labelled as protected.
        var endItem = new MenuItem
        {
            Header = IsProtectedProcess(row) ? T("ProtectedProcess") : T("EndProcess"),
            IsEnabled = !IsProtectedProcess(row),
            Tag = row,
            Style = (Style)FindResource("SysMenuItemStyle")
        };
        endItem.Click += EndProcessMenuItem_Click;

        menu.Items.Add(detailsItem);
        menu.Items.Add(new Separator { Style = (Style)FindResource("SysMenuSeparatorStyle") });
        menu.Items.Add(endItem);

        item.ContextMenu = menu;
        menu.IsOpen = true;
        e.Handled = true;
    }

    private void ProcessItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (sender is ListViewItem item && item.DataContext is ProcessRow row)
            ShowProcessDetails(row);
    }

    private void ProcessDetailsMenuItem_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem item && item.Tag is ProcessRow row)
            ShowProcessDetails(row);
    }
}
