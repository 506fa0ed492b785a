/*
 * Switches the window's text between en-GB and pl-PL, handles the custom title-bar buttons and
 * sidebar navigation, and fills the System Information and Users sections. LoadLanguage reads the
 * saved choice from HKCU and selects the matching combo item. LanguageCombo_SelectionChanged saves
 * a new choice. Both paths end in ApplyLanguage, which relabels controls and, once the window is
 * loaded, refreshes the data sections so their text is rebuilt in the new language. Navigation
 * always goes through NavigationButton_Click, which reads the section name from the button's Tag.
 * The code shares the _language, _loadingLanguage, _latestSensorSnapshot and users-cache fields.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Translates one visual node in place. Because of the else-if chain, only the first matching
    /// kind among TextBlock, ContentControl and HeaderedItemsControl is handled, and only string
    /// content is touched. The tooltip is handled separately, so a node can have both its text and
    /// its tooltip changed.
    /// </summary>
    private void ApplyTranslationToNode(DependencyObject node)
    {
        if (node is TextBlock textBlock && !string.IsNullOrWhiteSpace(textBlock.Text))
        {
            string canonical = CanonicalEnglishLiteral(textBlock.Text);

            // The looked-up value is discarded: the lookup only decides whether the node is
            // rewritten, so text with no table entry keeps its current wording.
            if (TryGetPolishLiteral(canonical, out _))
            {
                textBlock.Text = LocalizeLiteral(canonical);
            }
        }
        else if (node is ContentControl control && control.Content is string controlText)
        {
            string canonical = CanonicalEnglishLiteral(controlText);

            if (TryGetPolishLiteral(canonical, out _))
            {
                control.Content = LocalizeLiteral(canonical);
            }
        }
        else if (node is HeaderedItemsControl headeredControl && headeredControl.Header is string headerText)
        {
            string canonical = CanonicalEnglishLiteral(headerText);

            if (TryGetPolishLiteral(canonical, out _))
            {
                headeredControl.Header = LocalizeLiteral(canonical);
            }
        }

        // Unlike the branches above, a string tooltip is always reassigned. It gets the Polish
        // text when pl-PL has an entry, otherwise the canonical form, so switching back to English
        // restores English tooltips.
        if (node is FrameworkElement element && element.ToolTip is string toolTip)
        {
            string canonical = CanonicalEnglishToolTip(toolTip);
            element.ToolTip = _language == "pl-PL" && PolishToolTips.TryGetValue(canonical, out string? polish)
                ? polish
                : canonical;
        }
    }

    /// <summary>
    /// Lookup order is the selected language, then en-GB, then the key itself. For example, a key
    /// missing from both tables is shown as its raw name, such as "Dashboard". Languages must
    /// contain "en-GB", or the indexer throws when the selected language lacks the key.
    /// </summary>
    private string T(string key)
    {
        if (Languages.TryGetValue(_language, out var selected) && selected.TryGetValue(key, out var value))
        {
            return value;
        }

        return Languages["en-GB"].TryGetValue(key, out var fallback) ? fallback : key;
    }

    private void LoadLanguage()
    {
        // The flag makes LanguageCombo_SelectionChanged ignore the programmatic SelectedItem
        // change below, which would otherwise save to the registry and apply the language a second
        // time. The finally block clears the flag even if the registry read throws; such an
        // exception still reaches the caller, and ApplyLanguage is then skipped.
        _loadingLanguage = true;
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(LanguageRegistryPath);
            var saved = key?.GetValue("Language")?.ToString();
            // A missing value or one that is not a known language falls back to en-GB.
            _language = saved != null && Languages.ContainsKey(saved) ? saved : "en-GB";

            if (FindName("LanguageCombo") is ComboBox combo)
            {
                foreach (ComboBoxItem item in combo.Items)
                {
                    if (string.Equals(item.Tag?.ToString(), _language, StringComparison.OrdinalIgnoreCase))
                    {
                        combo.SelectedItem = item;
                        break;
                    }
                }
            }
        }
        finally
        {
            _loadingLanguage = false;
        }

        // Runs after the flag is cleared, so the combo guard is back in force while the labels are
        // rebuilt.
        ApplyLanguage();
    }

    private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores selections made while loading or applying a language, and items whose Tag is not
        // a known language.
        if (_loadingLanguage || sender is not ComboBox combo || combo.SelectedItem is not ComboBoxItem item)
        {
            return;
        }

        string? selected = item.Tag?.ToString();
        if (selected == null || !Languages.ContainsKey(selected))
        {
            return;
        }

        _language = selected;
        SyncComboDisplay(combo);
        // A failed registry write is swallowed: the language still changes for this session but
        // will not be restored at the next start.
        try
        {
            using var languageKey = Registry.CurrentUser.CreateSubKey(LanguageRegistryPath);
            languageKey?.SetValue("Language", _language);
        }
        catch { }
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        // Setting DateTime.MinValue makes the last hardware summary refresh look arbitrarily old,
        // so any elapsed-time check against this field lets the next refresh rebuild that text in
        // the new language.
        _lastHardwareSummaryRefreshUtc = DateTime.MinValue;
        ApplyStaticTranslations(this);
        NavDashboardText.Text = T("Dashboard");
        NavPerformanceText.Text = T("Performance");
        NavProcessesText.Text = T("Processes");
        NavStorageText.Text = T("Storage");
        NavNetworkText.Text = T("Network");
        NavUsersText.Text = T("Users");
        NavSystemInfoText.Text = T("SystemInfo");
        NavSettingsText.Text = T("Settings");

        SettingsTitleText.Text = T("Settings");
        SettingsDescriptionText.Text = T("SettingsDescription");
        MonitoringIntervalTitleText.Text = T("MonitoringInterval");
        MonitoringIntervalDescriptionText.Text = T("MonitoringDescription");
        LanguageTitleText.Text = T("Language");
        LanguageDescriptionText.Text = T("LanguageDescription");
        ProcessesTitleText.Text = T("Processes");
        ProcessesDescriptionText.Text = T("ProcessesDescription");
        ProcessSearchPlaceholder.Text = T("SearchProcesses");
        CpuThresholdLabel.Text = T("CpuThreshold");
        RefreshProcessesButton.Content = T("Refresh");
        ProcessHeaderText.Text = T("Process");
        CpuHeaderText.Text = T("Cpu");
        MemoryHeaderText.Text = T("Memory");
        ThreadsHeaderText.Text = T("Threads");
        // Only the first threshold item is relabelled, as the "All" entry; the other items keep
        // their content.
        if (ProcessThresholdCombo.Items.Count > 0 && ProcessThresholdCombo.Items[0] is ComboBoxItem allItem)
        {
            allItem.Content = T("All");
        }
        // Runs after the fixed labels so the prefix swap also covers generated text such as the
        // System Information lines.
        ApplyDynamicPolishLabels();

        GreetingStatusText.Text = _language == "pl-PL"
            ? "System działa prawidłowo."
            : "Your system is running smoothly.";
        UpdateGreeting();
        UpdateLocalizedClock();
        RefreshActiveProfileDisplay();
        UpdateEndSelectedButton();

        // Same guard as in LoadLanguage, so re-selecting the combo item does not re-enter the
        // selection handler.
        _loadingLanguage = true;
        try
        {
            SelectComboTag(LanguageCombo, _language);
        }
        finally
        {
            _loadingLanguage = false;
        }

        ApplySettingValues();
        UpdateActivityTimeLabels();
        SyncAllComboDisplays();
        UpdateHotkeyButtonLabels();
        UpdateFpsSupportStatus();
        if (_trayMenu != null)
        {
            BuildTrayMenu();
        }
        // Before the window has loaded, only labels change. Network is refreshed only while its
        // section is visible. The users refresh task is started without being awaited.
        if (IsLoaded)
        {
            RefreshStorage();
            RefreshUsersAsync(force: true);
            RefreshSystemInfo();
            var networkSection = FindName("NetworkSection") as ScrollViewer;
            if (networkSection != null && networkSection.Visibility == Visibility.Visible)
            {
                RefreshNetwork();
            }
        }
    }

    private void ApplyDynamicPolishLabels()
    {
        // These prefixes must match the labels that RefreshSystemInfo writes. In pl-PL an English
        // prefix is replaced by its Polish pair; in en-GB the reverse happens. With any other
        // language nothing changes.
        var prefixes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Computer:"] = "Komputer:",
            ["Build:"] = "Kompilacja:",
            ["Uptime:"] = "Czas pracy:",
            ["Motherboard:"] = "Płyta główna:",
            ["BIOS vendor:"] = "Producent BIOS-u:",
            ["BIOS version:"] = "Wersja BIOS-u:",
            ["Cores / threads:"] = "Rdzenie / wątki:",
            ["Current clock:"] = "Bieżące taktowanie:",
            ["Installed:"] = "Zainstalowano:",
            ["Currently used:"] = "Obecnie używane:",
            ["Clock:"] = "Taktowanie:",
            ["Adapter:"] = "Karta sieciowa:",
            ["Type:"] = "Typ:",
            ["Link speed:"] = "Prędkość łącza:",
            ["Peak:"] = "Szczyt:",
            ["Total received"] = "Łącznie odebrano",
            ["Total sent"] = "Łącznie wysłano"
        };
        // Only TextBlocks present in the visual tree when this runs are reached.
        foreach (var text in FindVisualChildren<TextBlock>(this))
        {
            foreach (var pair in prefixes)
            {
                if (_language == "pl-PL" && text.Text.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps the rest of the text after the prefix. For example, "Uptime: 3h 5m"
                    // becomes "Czas pracy: 3h 5m". The break stops after the first matching pair,
                    // so a line is never rewritten twice.
                    text.Text = pair.Value + text.Text[pair.Key.Length..];
                    break;
                }

                if (_language == "en-GB" && text.Text.StartsWith(pair.Value, StringComparison.OrdinalIgnoreCase))
                {
                    text.Text = pair.Key + text.Text[pair.Value.Length..];
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Walks depth-first, yielding each parent before its descendants. A null root yields nothing,
    /// and the iterator is lazy, so the tree is read while the caller enumerates.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject? root) where T : DependencyObject
    {
        if (root == null)
        {
            yield break;
        }

        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T typed)
            {
                yield return typed;
            }

            foreach (var descendant in FindVisualChildren<T>(child))
            {
                yield return descendant;
            }
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Case-insensitive, so "tray" also hides the window instead of closing it.
        if (string.Equals(_closeBehaviour, "Tray", StringComparison.OrdinalIgnoreCase))
        {
            HideToTray();
            return;
        }

        // Marks the close as permitted before Close is called; the tray path above leaves the flag
        // untouched.
        _allowClose = true;
        Close();
    }

    private void MainWindowDragArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left)
        {
            return;
        }

        // A double-click on the drag area toggles maximise instead of starting a drag.
        if (e.ClickCount == 2)
        {
            WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
            return;
        }

        // In WPF, DragMove throws when the left button is no longer pressed; that exception is
        // ignored here.
        try
        {
            DragMove();
        }
        catch
        {
        }
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        // If the checkbox is absent or unchecked, the window minimises normally.
        if (MinimizeToTrayCheck?.IsChecked == true)
        {
            HideToTray();
            return;
        }

        WindowState = WindowState.Minimized;
    }

    private void MaximizeButton_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
    }

    private void UpdateGreeting()
    {
        int hour = DateTime.Now.Hour;
        // The hour bands are 0–11 morning, 12–17 afternoon and 18–23 evening. For example, 17:59
        // gives the afternoon greeting and 18:00 the evening one.
        string greeting = hour < 12 ? T("GreetingMorning") : hour < 18 ? T("GreetingAfternoon") : T("GreetingEvening");
        string name = Environment.UserName;
        GreetingText.Text = string.IsNullOrWhiteSpace(name) ? $"{greeting}." : $"{greeting}, {name}.";
    }

    private void SetActiveNavigation(Button activeButton)
    {
        // Resets all eight navigation buttons before styling the active one, so exactly one button
        // shows the active style. FindResource throws if either style key is missing.
        foreach (var button in new[] { DashboardButton, PerformanceButton, ProcessesButton, StorageButton, NetworkButton, UsersButton, SystemInfoButton, SettingsButton })
        {
            button.Style = (Style)FindResource("NavButtonStyle");
        }

        activeButton.Style = (Style)FindResource("ActiveNavButtonStyle");
    }

    private void NavigateToSection(string section)
    {
        // Any unknown section name falls back to the Dashboard button.
        Button? button = section switch
        {
            "Dashboard" => DashboardButton,
            "Performance" => PerformanceButton,
            "Processes" => ProcessesButton,
            "Storage" => StorageButton,
            "Network" => NetworkButton,
            "Users" => UsersButton,
            "SystemInfo" => SystemInfoButton,
            "Settings" => SettingsButton,
            _ => DashboardButton
        };

        if (button != null)
        {
            // Reuses the click handler so programmatic navigation has the same side effects as a
            // click. The section actually shown comes from the button's Tag, not from the string
            // passed in here.
            NavigationButton_Click(button, new RoutedEventArgs());
        }
    }

    private void NavigationButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not string section)
        {
            return;
        }

        SetActiveNavigation(button);

        // The dashboard and all other sections live in two separate containers; exactly one of
        // them is visible.
        DashboardContent.Visibility = section == "Dashboard" ? Visibility.Visible : Visibility.Collapsed;
        SectionContent.Visibility = section == "Dashboard" ? Visibility.Collapsed : Visibility.Visible;
        if (section == "Dashboard")
        {
            // Redraws from the last sensor snapshot without animation. Without a snapshot, the
            // dashboard keeps whatever it showed before.
            if (_latestSensorSnapshot is not null)
            {
                UpdateDashboard(_latestSensorSnapshot, animate: false);
            }

            return;
        }

        PerformanceSection.Visibility = section == "Performance" ? Visibility.Visible : Visibility.Collapsed;
        ProcessesSection.Visibility = section == "Processes" ? Visibility.Visible : Visibility.Collapsed;
        StorageSection.Visibility = section == "Storage" ? Visibility.Visible : Visibility.Collapsed;
        NetworkSection.Visibility = section == "Network" ? Visibility.Visible : Visibility.Collapsed;
        UsersSection.Visibility = section == "Users" ? Visibility.Visible : Visibility.Collapsed;
        SystemInfoSection.Visibility = section == "SystemInfo" ? Visibility.Visible : Visibility.Collapsed;
        SettingsSection.Visibility = section == "Settings" ? Visibility.Visible : Visibility.Collapsed;

        if (section == "Performance")
        {
            if (_latestSensorSnapshot is not null)
            {
                UpdateDashboard(_latestSensorSnapshot, animate: false);
            }
            // The Performance section also triggers a network refresh, not only the Network
            // section.
            RefreshNetwork();
        }
        else if (section == "Processes")
        {
            RefreshProcessesAsync();
        }
        else if (section == "Storage")
        {
            RefreshStorage();
        }
        else if (section == "Network")
        {
            RefreshNetwork();
        }
        else if (section == "Users")
        {
            RefreshUsersAsync(force: false);
        }
        else if (section == "SystemInfo")
        {
            RefreshSystemInfo();
        }
    }

    // The registry's ProductName still says Windows 10 on Windows 11: the build number tells them apart.
    private static string WindowsProductName(string? build)
    {
        string name = ReadRegistryString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName") ?? "Windows";
        // Example: build "22631" parses to at least 22000, so "Windows 10 Pro" becomes "Windows 11
        // Pro". A build that does not parse leaves the name unchanged.
        if (int.TryParse(build, out int buildNumber) && buildNumber >= 22000)
        {
            name = name.Replace("Windows 10", "Windows 11", StringComparison.OrdinalIgnoreCase);
        }

        return name;
    }

    private void RefreshSystemInfo()
    {
        // The timestamp is set before the try block, so a refresh that fails still counts as the
        // latest one.
        _lastSystemInfoRefreshUtc = DateTime.UtcNow;
        try
        {
            string? display = ReadRegistryString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion");
            // If the registry has no build number, the build from Environment.OSVersion is used.
            string? build = ReadRegistryString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber") ?? Environment.OSVersion.Version.Build.ToString();
            string name = WindowsProductName(build);

            // These "Label: value" prefixes are the same pairs ApplyDynamicPolishLabels swaps, so
            // a later language change can rewrite them in place.
            SetText("SiComputerText", $"{(_language == "pl-PL" ? "Komputer" : "Computer")}: {Environment.MachineName}");
            SetText("SiWindowsText", $"Windows: {name}{(string.IsNullOrWhiteSpace(display) ? "" : $" {display}")}");
            SetText("SiBuildText", $"{(_language == "pl-PL" ? "Kompilacja" : "Build")}: {build}");
            SetText("SiUptimeText", $"{(_language == "pl-PL" ? "Czas pracy" : "Uptime")}: {FormatUptime(TimeSpan.FromMilliseconds(Environment.TickCount64))}");

            string? maker = ReadRegistryString(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardManufacturer");
            string? product = ReadRegistryString(@"HARDWARE\DESCRIPTION\System\BIOS", "BaseBoardProduct");
            SetText("SiBoardText", $"{(_language == "pl-PL" ? "Płyta główna" : "Motherboard")}: {CleanBoardName(maker, product)}");
            SetText("SiBiosVendorText", $"{(_language == "pl-PL" ? "Producent BIOS-u" : "BIOS vendor")}: {ReadRegistryString(@"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVendor") ?? "--"}");
            SetText("SiBiosVersionText", $"{(_language == "pl-PL" ? "Wersja BIOS-u" : "BIOS version")}: {ReadRegistryString(@"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion") ?? "--"}");

            // With no snapshot yet, an empty list makes every sensor lookup below miss, so fields
            // show "--" or "detecting...".
            var readings = (IReadOnlyList<SensorReading>?)_latestSensorSnapshot?.Readings ?? Array.Empty<SensorReading>();
            string cpu = FindComponent(readings, "cpu");
            string gpu = FindComponent(readings, "gpu");
            SetText("SiCpuNameText", string.IsNullOrWhiteSpace(cpu) ? LocalizeLiteral("CPU: detecting...") : cpu);
            SetText("SiGpuNameText", string.IsNullOrWhiteSpace(gpu) ? LocalizeLiteral("GPU: detecting...") : gpu);

            int cores = GetPhysicalCoreCountFromEnvironment();
            // If the physical core count is non-positive or larger than the logical count, it is
            // estimated as half the logical processors, with a minimum of one. For example, 16
            // logical processors give 8, and 1 gives 1.
            if (cores <= 0 || cores > Environment.ProcessorCount) cores = Math.Max(1, Environment.ProcessorCount / 2);
            SetText("SiCpuCoresText", $"{(_language == "pl-PL" ? "Rdzenie / wątki" : "Cores / threads")}: {cores} / {Environment.ProcessorCount}");

            // A clock reading that also matches "core" is preferred; otherwise any clock reading
            // is used.
            SensorReading? cpuClock = Find(readings, "cpu", "clock", "core") ?? Find(readings, "cpu", "clock", null);
            SensorReading? gpuClock = Find(readings, "gpu", "clock", "core") ?? Find(readings, "gpu", "clock", null);
            SetText("SiCpuClockText", $"{(_language == "pl-PL" ? "Bieżące taktowanie" : "Current clock")}: {(cpuClock == null ? "--" : $"{cpuClock.Value:0} MHz")}");
            SetText("SiGpuClockText", $"{(_language == "pl-PL" ? "Bieżące taktowanie" : "Current clock")}: {(gpuClock == null ? "--" : $"{gpuClock.Value:0} MHz")}");

            var gpuUsed = FindGpuMemory(readings, "memory used");
            var gpuTotal = FindGpuMemory(readings, "memory total");
            if (gpuUsed != null && gpuTotal != null)
            {
                // Divides by 1024 for display in GB; for example, readings of 8192 and 12288 print
                // "VRAM: 8 / 12 GB".
                SetText("SiGpuVramText", $"VRAM: {gpuUsed.Value / 1024f:0.##} / {gpuTotal.Value / 1024f:0.##} GB");
            }
            else if (gpuTotal != null)
            {
                SetText("SiGpuVramText", $"VRAM: {gpuTotal.Value / 1024f:0.##} GB");
            }
            else
            {
                SetText("SiGpuVramText", "VRAM: --");
            }

            var ramLoad = Find(readings, "memory", "load", "memory") ?? Find(readings, "memory", "load", null);
            double totalGb = GetTotalPhysicalMemoryGb();
            totalGb = RoundRamCapacity(totalGb);
            SetText("SiRamTotalText", $"{(_language == "pl-PL" ? "Zainstalowano" : "Installed")}: {(totalGb > 0 ? $"{totalGb:0} GB" : "--")}");
            // Used RAM is the total times the clamped load percentage divided by 100. For example,
            // 32 GB at 45.5% shows "14.6 GB". A missing load reading or unknown total shows "--".
            SetText("SiRamUsedText", $"{(_language == "pl-PL" ? "Obecnie używane" : "Currently used")}: {(ramLoad == null || totalGb <= 0 ? "--" : $"{totalGb * Clamp(ramLoad.Value) / 100:0.#} GB")}");
            var ramClock = FindRamClock(readings);
            // If no sensor gives a RAM clock, a positive stored fallback clock is used instead;
            // zero or below means none is shown.
            float? ramClockMhz = ramClock != null ? ramClock.Value : (_fallbackRamClockMhz > 0 ? (float)_fallbackRamClockMhz : null);
            SetText("SiRamClockText", $"{(_language == "pl-PL" ? "Taktowanie" : "Clock")}: {(ramClockMhz == null ? "--" : $"{ramClockMhz.Value:0} MHz")}");

            // Picks the operational adapter with the highest reported Speed, ignoring loopback and
            // tunnel interfaces.
            var net = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback && n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                .OrderByDescending(n => n.Speed)
                .FirstOrDefault();
            SetText("SiNetworkAdapterText", $"{(_language == "pl-PL" ? "Karta sieciowa" : "Adapter")}: {net?.Name ?? "--"}");
            SetText("SiNetworkTypeText", $"{(_language == "pl-PL" ? "Typ" : "Type")}: {(net == null ? "--" : FriendlyNetworkType(net.NetworkInterfaceType))}");
            // Speed is in bits per second, so 1,000,000,000 prints "1000 Mbps". A non-positive
            // speed shows "--".
            SetText("SiNetworkSpeedText", $"{(_language == "pl-PL" ? "Prędkość łącza" : "Link speed")}: {(net == null || net.Speed <= 0 ? "--" : $"{net.Speed / 1_000_000.0:0.#} Mbps")}");

            var driveRows = new List<SystemInfoDriveRow>();
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                // Each drive is read inside its own try block, so a drive that fails to report is
                // skipped while the others are still listed.
                try
                {
                    if (!drive.IsReady) continue;
                    string label = string.IsNullOrWhiteSpace(drive.VolumeLabel) ? LocalizeLiteral("Local Disk") : drive.VolumeLabel;
                    driveRows.Add(new SystemInfoDriveRow(
                        drive.Name.TrimEnd('\\'),
                        $"{label}  •  {LocalizeLiteral(drive.DriveType switch { DriveType.Fixed => "Fixed drive", DriveType.Removable => "Removable drive", DriveType.Network => "Network drive", DriveType.CDRom => "Optical drive", DriveType.Ram => "RAM drive", _ => drive.DriveType.ToString() })}  •  {drive.DriveFormat}",
                        $"{FormatStorageBytes(drive.TotalSize - drive.AvailableFreeSpace)} {LocalizeLiteral("used")} / {FormatStorageBytes(drive.TotalSize)}"));
                }
                catch { }
            }
            // A failure anywhere in the outer try block stops the remaining updates; lines already
            // set keep their new text.
            SiStorageList.ItemsSource = driveRows;
        }
        catch { }
    }

    private static string CleanBoardName(string? maker, string? product)
    {
        string m = (maker ?? "").Trim();
        string p = (product ?? "").Trim();
        // Only this exact maker string, compared case-insensitively, is shortened.
        if (m.Equals("ASUSTeK COMPUTER INC.", StringComparison.OrdinalIgnoreCase)) m = "ASUS";
        // The result is maker and product joined by a space. If one is blank, the other is used
        // alone; if both are blank, "--".
        return string.IsNullOrWhiteSpace(m) ? (string.IsNullOrWhiteSpace(p) ? "--" : p) : string.IsNullOrWhiteSpace(p) ? m : $"{m} {p}";
    }

    /// <summary>
    /// Example: 1 day, 2 h and 3 min gives "1d 2h 3m"; under a day, such as 5 h 7 min, gives "5h
    /// 7m".
    /// </summary>
    private static string FormatUptime(TimeSpan uptime) =>
        uptime.TotalDays >= 1 ? $"{(int)uptime.TotalDays}d {uptime.Hours}h {uptime.Minutes}m" : $"{uptime.Hours}h {uptime.Minutes}m";

    private void CopySystemInfoButton_Click(object sender, RoutedEventArgs e)
    {
        // Refreshes first so the copied text matches current values; the lines are then read back
        // from the controls.
        RefreshSystemInfo();
        // If the list has no rows source, the storage part of the copied text is empty.
        var drives = (SiStorageList.ItemsSource as IEnumerable<SystemInfoDriveRow>) ?? Array.Empty<SystemInfoDriveRow>();
        bool pl = _language == "pl-PL";
        // CPU and GPU lines get a "CPU: "/"GPU: " prefix when the sensor name lacks one; the
        // "detecting..." placeholders may already have it.
        string text = string.Join(Environment.NewLine, new[]
        {
            pl ? "BRIDATEC — INFORMACJE O SYSTEMIE" : "BRIDATEC SYSTEM INFORMATION",
            GetText("SiComputerText"), GetText("SiWindowsText"), GetText("SiBuildText"), GetText("SiUptimeText"),
            GetText("SiBoardText"), GetText("SiBiosVendorText"), GetText("SiBiosVersionText"),
            GetText("SiCpuNameText") is var cpuName && cpuName.StartsWith("CPU: ") ? cpuName : "CPU: " + cpuName, GetText("SiCpuCoresText"), GetText("SiCpuClockText"),
            GetText("SiGpuNameText") is var gpuName && gpuName.StartsWith("GPU: ") ? gpuName : "GPU: " + gpuName, GetText("SiGpuVramText"), GetText("SiGpuClockText"),
            "RAM: " + GetText("SiRamTotalText"), GetText("SiRamUsedText"), GetText("SiRamClockText"),
            GetText("SiNetworkAdapterText"), GetText("SiNetworkTypeText"), GetText("SiNetworkSpeedText"),
            pl ? "Dyski:" : "Storage:", string.Join(Environment.NewLine, drives.Select(d => $"  {d.Name}: {d.Details} — {d.Capacity}"))
        });
        // Any clipboard failure is swallowed; nothing is copied and no message is shown.
        try { Clipboard.SetText(text); } catch { }
    }

    /// <summary>
    /// UseShellExecute lets the shell resolve the .exe and the .msc file by association. Launch
    /// failures are ignored.
    /// </summary>
    private void OpenMsInfoButton_Click(object sender, RoutedEventArgs e) { try { Process.Start(new ProcessStartInfo("msinfo32.exe") { UseShellExecute = true }); } catch { } }
    private void OpenDeviceManagerButton_Click(object sender, RoutedEventArgs e) { try { Process.Start(new ProcessStartInfo("devmgmt.msc") { UseShellExecute = true }); } catch { } }
    private void RefreshUsersButton_Click(object sender, RoutedEventArgs e) => RefreshUsersAsync(force: true);

    private async Task RefreshUsersAsync(bool force)
    {
        // Skips the refresh before the window has loaded or while another refresh is running.
        if (!IsLoaded || _usersRefreshInProgress)
        {
            return;
        }

        // An unforced call within 8 seconds of the last capture redisplays the cached rows instead
        // of capturing again.
        if (!force && _usersCache != null && (DateTime.UtcNow - _usersLastRefreshUtc) < TimeSpan.FromSeconds(8))
        {
            ApplyUsersRows(_usersCache);
            return;
        }

        _usersRefreshInProgress = true;
        var refreshButton = FindName("RefreshUsersButton") as Button;
        if (refreshButton != null)
        {
            refreshButton.IsEnabled = false;
        }
        var statusText = FindName("UsersRefreshStatusText") as TextBlock;
        if (statusText != null)
        {
            statusText.Text = LocalizeLiteral("Refreshing...");
        }

        try
        {
            // The label is localised here, before the capture runs on a worker thread, and passed
            // in as a plain string.
            string signedInText = LocalizeLiteral("Signed in");
            var rows = await Task.Run(() => CaptureUsersRows(signedInText));
            _usersCache = rows;
            _usersLastRefreshUtc = DateTime.UtcNow;
            ApplyUsersRows(rows);
            // The status control is looked up again after the await, instead of reusing the
            // earlier reference.
            statusText = FindName("UsersRefreshStatusText") as TextBlock;
            if (statusText != null)
            {
                statusText.Text = LocalizeLiteral("Updated just now");
            }
        }
        catch
        {
            statusText = FindName("UsersRefreshStatusText") as TextBlock;
            if (statusText != null)
            {
                statusText.Text = _language == "pl-PL" ? "Nie udało się odświeżyć" : "Refresh failed";
            }
        }
        finally
        {
            // Clears the in-progress flag and re-enables the button whether the refresh succeeded
            // or failed.
            _usersRefreshInProgress = false;
            refreshButton = FindName("RefreshUsersButton") as Button;
            if (refreshButton != null)
            {
                refreshButton.IsEnabled = true;
            }
        }
    }
}
