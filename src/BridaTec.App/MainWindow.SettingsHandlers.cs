/*
 * Stores the main window's settings under a per-user registry key and applies them to the
 * interface, the timers and the compact and overlay windows. PersistCurrentSettings writes every
 * setting in one pass. Each control handler updates its own label and live state, then calls
 * SaveSetting for only the value that changed. SaveSetting does nothing while _loadingSettings is
 * set, so loading values into controls does not write them back. ApplySettingValues rebuilds
 * labels, scaling and window properties from the current control values without saving anything,
 * and UpdateStartupRegistration maintains the Windows Run entry.
 */
using Microsoft.Win32;
using BridaTec.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Media;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Writes every setting as a string. Numbers use the invariant culture, so 1.5 is stored as
    /// "1.5" and not "1,5" on a comma-decimal system. Check boxes are stored as "True"/"False", and
    /// anything other than checked, including null, counts as "False".
    /// </summary>
    private void PersistCurrentSettings()
    {
        // The writes run in order inside one try with an empty catch, so an exception part way
        // through skips the remaining values without any message.
        try
        {
            // CreateSubKey opens the key if it exists and creates it if not, and the using
            // statement releases the handle.
            using var key = Registry.CurrentUser.CreateSubKey(SettingsRegistryPath);
            if (key is null) return;
            // Stores 1 second when the sensor timer does not exist yet.
            key.SetValue("MonitoringInterval", (_sensorTimer?.Interval.TotalSeconds ?? 1).ToString(CultureInfo.InvariantCulture));
            key.SetValue("ProcessRefreshSeconds", ProcessRefreshSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("InterfaceScale", InterfaceScaleSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("CpuAlert", CpuAlertSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("GpuAlert", GpuAlertSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("RamAlert", RamAlertSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("HardwareAlerts", HardwareAlertsCheck.IsChecked == true ? "True" : "False");
            key.SetValue("StartMinimized", StartMinimizedCheck.IsChecked == true ? "True" : "False");
            key.SetValue("MinimizeToTray", MinimizeToTrayCheck.IsChecked == true ? "True" : "False");
            key.SetValue("CompactAlwaysOnTop", CompactAlwaysOnTopCheck.IsChecked == true ? "True" : "False");
            key.SetValue("OverlayAlwaysOnTop", OverlayAlwaysOnTopCheck.IsChecked == true ? "True" : "False");
            key.SetValue("OverlayLockPosition", OverlayLockPositionCheck.IsChecked == true ? "True" : "False");
            key.SetValue("OverlayClickThrough", OverlayClickThroughCheck.IsChecked == true ? "True" : "False");
            key.SetValue("MiniGraphs", MiniGraphsCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ShowFps", ShowFpsCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ShowCpuMetric", ShowCpuMetricCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ShowGpuMetric", ShowGpuMetricCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ShowRamMetric", ShowRamMetricCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ShowNetworkMetric", ShowNetworkMetricCheck.IsChecked == true ? "True" : "False");
            key.SetValue("ActivityCpuVisible", CpuActivityToggle.IsChecked == true ? "True" : "False");
            key.SetValue("ActivityGpuVisible", GpuActivityToggle.IsChecked == true ? "True" : "False");
            key.SetValue("ActivityRamVisible", RamActivityToggle.IsChecked == true ? "True" : "False");
            key.SetValue("ActivityNetworkVisible", NetworkActivityToggle.IsChecked == true ? "True" : "False");
            key.SetValue("OverlayOpacity", OverlayOpacitySlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("StartupDisplayMode", _startupDisplayMode);
            key.SetValue("LastDisplayMode", _lastDisplayMode);
            key.SetValue("OverlaySize", _overlaySize);
            key.SetValue("CompactHotkeyDisplay", _compactHotkeyDisplay);
            key.SetValue("CompactHotkeyModifiers", _compactHotkeyModifiers.ToString(CultureInfo.InvariantCulture));
            key.SetValue("CompactHotkeyVirtualKey", _compactHotkeyVirtualKey.ToString(CultureInfo.InvariantCulture));
            key.SetValue("OverlayHotkeyDisplay", _overlayHotkeyDisplay);
            key.SetValue("OverlayHotkeyModifiers", _overlayHotkeyModifiers.ToString(CultureInfo.InvariantCulture));
            key.SetValue("OverlayHotkeyVirtualKey", _overlayHotkeyVirtualKey.ToString(CultureInfo.InvariantCulture));
            // Positions are written only when they are finite. A NaN position therefore leaves any
            // stored value untouched instead of writing "NaN".
            if (double.IsFinite(_compactLeft)) key.SetValue("CompactLeft", _compactLeft.ToString(CultureInfo.InvariantCulture));
            if (double.IsFinite(_compactTop)) key.SetValue("CompactTop", _compactTop.ToString(CultureInfo.InvariantCulture));
            if (double.IsFinite(_overlayLeft)) key.SetValue("OverlayLeft", _overlayLeft.ToString(CultureInfo.InvariantCulture));
            if (double.IsFinite(_overlayTop)) key.SetValue("OverlayTop", _overlayTop.ToString(CultureInfo.InvariantCulture));
            // Combo selections are stored by their Tag. The default shown applies when nothing is
            // selected or the item has no tag.
            key.SetValue("CloseBehaviour", (CloseBehaviourCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Exit");
            key.SetValue("TemperatureUnit", (TemperatureUnitCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "C");
            key.SetValue("DataRateUnit", (DataRateUnitCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Auto");
            key.SetValue("Theme", _currentThemeTag);
            key.SetValue("ActivityRangeSeconds", _activityRangeSeconds.ToString(CultureInfo.InvariantCulture));
        }
        catch { }
    }

    /// <summary>
    /// Writes a single value. Bools passed by the check handlers are stored by RegistryKey.SetValue
    /// as REG_SZ strings "True"/"False", which matches the form PersistCurrentSettings writes.
    /// </summary>
    private void SaveSetting(string name, object value)
    {
        if (_loadingSettings) return;
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(SettingsRegistryPath);
            key?.SetValue(name, value);
        }
        catch { }

        // After the registry write, a named active profile is saved again so it follows the
        // change. Empty or whitespace names and the names Balanced and Performance (compared
        // case-insensitively) are never re-saved here.
        if (!_loadingSettings && !string.IsNullOrWhiteSpace(_activeProfile) &&
            !string.Equals(_activeProfile, "Balanced", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(_activeProfile, "Performance", StringComparison.OrdinalIgnoreCase))
            SaveProfile(_activeProfile);
    }

    /// <summary>
    /// Pushes the current control values into the process timer, value labels, layout scale and any
    /// open companion windows. FindName lookups let missing elements be skipped instead of
    /// throwing.
    /// </summary>
    private void ApplySettingValues()
    {
        if (_processTimer is not null)
            _processTimer.Interval = TimeSpan.FromSeconds(ProcessRefreshSlider.Value);
        // The "0.##" format drops trailing zeros, so 2.5 shows "2.5 seconds" and 2 shows "2
        // seconds". Under pl-PL the unit is "s".
        ProcessRefreshValueText.Text = _language == "pl-PL"
            ? $"{ProcessRefreshSlider.Value:0.##} s"
            : $"{ProcessRefreshSlider.Value:0.##} seconds";

        InterfaceScaleValueText.Text = $"{InterfaceScaleSlider.Value:0}%";
        if (FindName("AppRootGrid") is Grid root)
        {
            // The scale is clamped while the label above keeps the raw value. A slider value of
            // 150 gives 1.5, which is clamped to 1.20, and 80 is raised to 0.90.
            var scale = Math.Clamp(InterfaceScaleSlider.Value / 100.0, 0.90, 1.20);
            root.LayoutTransform = new ScaleTransform(scale, scale);
        }

        if (FindName("CpuAlertSlider") is Slider cpuAlert)
            if (FindName("CpuAlertValueText") is TextBlock cpuText) cpuText.Text = FormatTemperatureSetting(cpuAlert.Value);
        if (FindName("GpuAlertSlider") is Slider gpuAlert)
            if (FindName("GpuAlertValueText") is TextBlock gpuText) gpuText.Text = FormatTemperatureSetting(gpuAlert.Value);
        if (FindName("RamAlertSlider") is Slider ramAlert)
            if (FindName("RamAlertValueText") is TextBlock ramText) ramText.Text = $"{ramAlert.Value:0}%";
        if (FindName("OverlayOpacityValueText") is TextBlock opacityText)
            opacityText.Text = $"{OverlayOpacitySlider.Value:0}%";
        if (_compactWindow is not null)
            _compactWindow.Topmost = CompactAlwaysOnTopCheck.IsChecked == true;
        if (_overlayWindow is not null)
        {
            _overlayWindow.Topmost = OverlayAlwaysOnTopCheck.IsChecked == true;
            // Opacity is clamped to 0.55–1.0, so a slider value of 40 still gives 0.55 and the
            // overlay never becomes nearly invisible.
            _overlayWindow.Opacity = Math.Clamp(OverlayOpacitySlider.Value / 100.0, 0.55, 1.0);
            ApplyOverlayInteractionStyle();
        }
        // Graph visibility is refreshed whether or not the companion windows exist.
        UpdateCompanionGraphVisibility();
    }

    /// <summary>
    /// Changes the label and the timer interval immediately. While settings are loading, the label
    /// and timer still change, but SaveSetting skips the write.
    /// </summary>
    private void ProcessRefreshSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (FindName("ProcessRefreshValueText") is TextBlock text)
            text.Text = _language == "pl-PL" ? $"{e.NewValue:0.##} s" : $"{e.NewValue:0.##} seconds";
        if (_processTimer is not null)
            _processTimer.Interval = TimeSpan.FromSeconds(e.NewValue);
        SaveSetting("ProcessRefreshSeconds", e.NewValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Uses the same clamp as ApplySettingValues, so the two must change together to keep live and
    /// reapplied scaling in step.
    /// </summary>
    private void InterfaceScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (FindName("InterfaceScaleValueText") is TextBlock text) text.Text = $"{e.NewValue:0}%";
        if (FindName("AppRootGrid") is Grid root)
        {
            double scale = Math.Clamp(e.NewValue / 100.0, 0.90, 1.20);
            root.LayoutTransform = new ScaleTransform(scale, scale);
        }
        SaveSetting("InterfaceScale", e.NewValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Shared by all three alert sliders. All three labels are refreshed on every change, but only
    /// the slider that raised the event is saved.
    /// </summary>
    private void AlertSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (FindName("CpuAlertValueText") is TextBlock cpu) cpu.Text = FormatTemperatureSetting(CpuAlertSlider.Value);
        if (FindName("GpuAlertValueText") is TextBlock gpu) gpu.Text = FormatTemperatureSetting(GpuAlertSlider.Value);
        if (FindName("RamAlertValueText") is TextBlock ram) ram.Text = $"{RamAlertSlider.Value:0}%";
        if (sender == CpuAlertSlider) SaveSetting("CpuAlert", e.NewValue.ToString(CultureInfo.InvariantCulture));
        if (sender == GpuAlertSlider) SaveSetting("GpuAlert", e.NewValue.ToString(CultureInfo.InvariantCulture));
        if (sender == RamAlertSlider) SaveSetting("RamAlert", e.NewValue.ToString(CultureInfo.InvariantCulture));
    }

    private void SimpleSettingCheck_Click(object sender, RoutedEventArgs e)
    {
        if (sender == HardwareAlertsCheck)
        {
            SaveSetting("HardwareAlerts", HardwareAlertsCheck.IsChecked == true);
            // Clears all active-alert flags so alerts start fresh. When alerts are turned on, the
            // latest snapshot is evaluated again from a clean state. When they are turned off, the
            // flags simply stay cleared.
            _alertCpuActive = _alertGpuActive = _alertRamActive = false;
            if (HardwareAlertsCheck.IsChecked == true && _latestSensorSnapshot is not null)
                EvaluateHardwareAlerts(_latestSensorSnapshot);
        }
        else if (sender == StartMinimizedCheck)
        {
            SaveSetting("StartMinimized", StartMinimizedCheck.IsChecked == true);
            // The Run entry's command line contains the --minimized flag, so it is rewritten here,
            // but only when start-with-Windows is checked.
            if (StartWithWindowsCheck?.IsChecked == true)
                UpdateStartupRegistration(true);
        }
        else if (sender == MinimizeToTrayCheck)
        {
            SaveSetting("MinimizeToTray", MinimizeToTrayCheck.IsChecked == true);
            UpdateTrayIconAvailability();
        }
    }

    private void SimpleComboSetting_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores events raised while loading, from a non-ComboBox sender, or when there is no
        // ComboBoxItem selection. A missing tag becomes an empty string, and each branch maps that
        // to its own default.
        if (_loadingSettings || sender is not ComboBox combo || combo.SelectedItem is not ComboBoxItem item) return;
        var tag = item.Tag?.ToString() ?? "";
        SyncComboDisplay(combo);
        if (combo == CloseBehaviourCombo)
        {
            _closeBehaviour = string.IsNullOrWhiteSpace(tag) ? "Exit" : tag;
            SaveSetting("CloseBehaviour", _closeBehaviour);
            UpdateTrayIconAvailability();
        }
        else if (combo == TemperatureUnitCombo)
        {
            SaveSetting("TemperatureUnit", string.IsNullOrWhiteSpace(tag) ? "C" : tag);
            // Reformats the temperature labels in the new unit, then forces a dashboard redraw
            // from the last snapshot.
            ApplySettingValues();
            if (_latestSensorSnapshot is not null) UpdateDashboard(_latestSensorSnapshot, true);
        }
        else if (combo == DataRateUnitCombo)
        {
            SaveSetting("DataRateUnit", string.IsNullOrWhiteSpace(tag) ? "Auto" : tag);
            // The network refresh and redraw are skipped while the window is not loaded yet, but
            // the value is still saved.
            if (IsLoaded)
            {
                RefreshNetwork();
                if (_latestSensorSnapshot is not null) UpdateDashboard(_latestSensorSnapshot, true);
            }
        }
        else if (combo == ThemeCombo)
        {
            // Stops re-entry when the theme combo is changed in code while a theme is being
            // applied.
            if (_applyingThemeSelection) return;
            // Choosing the editor entry neither applies nor saves a theme. The dropdown is closed
            // and the editor opens at Background priority, after the current selection change has
            // finished.
            if (string.Equals(tag, "CustomEditor", StringComparison.OrdinalIgnoreCase))
            {
                combo.IsDropDownOpen = false;
                Dispatcher.BeginInvoke(new Action(ShowCustomThemeEditor), DispatcherPriority.Background);
                return;
            }
            ApplyThemeTag(string.IsNullOrWhiteSpace(tag) ? "Blue" : tag, true);
            UpdateThemeDeleteButtonState();
        }
        else if (combo == OverlaySizeCombo)
        {
            if (_applyingOverlaySizeSelection) return;
            // The third argument passes whether the overlay is showing right now.
            ApplyOverlaySize(string.IsNullOrWhiteSpace(tag) ? "Normal" : tag, true, _overlayWindow?.IsVisible == true);
        }
        else if (combo == StartupDisplayModeCombo)
        {
            // Unknown tags fall back to Normal. Remember is accepted here but is never stored as a
            // last display mode.
            _startupDisplayMode = tag is "Normal" or "Compact" or "Overlay" or "Remember" ? tag : "Normal";
            SaveSetting("StartupDisplayMode", _startupDisplayMode);
        }
    }

    /// <summary>
    /// Normalizes the mode to Compact, Overlay or Normal. The pattern match is case-sensitive, so
    /// "overlay" becomes "Normal". The comparison that skips an unchanged write is
    /// case-insensitive.
    /// </summary>
    private void SetLastDisplayMode(string mode)
    {
        var normalized = mode is "Compact" or "Overlay" ? mode : "Normal";
        if (string.Equals(_lastDisplayMode, normalized, StringComparison.OrdinalIgnoreCase)) return;
        _lastDisplayMode = normalized;
        SaveSetting("LastDisplayMode", _lastDisplayMode);
    }

    /// <summary>
    /// Thin button handlers that pass on to the shared mode and hotkey routines.
    /// </summary>
    private void OpenCompactModeButton_Click(object sender, RoutedEventArgs e) => OpenCompactMode();

    private void OpenOverlayModeButton_Click(object sender, RoutedEventArgs e) => OpenOverlayMode();

    /// <summary>
    /// true selects the compact-window hotkey and false selects the overlay hotkey.
    /// </summary>
    private void CompactHotkeyButton_Click(object sender, RoutedEventArgs e) => ConfigureHotkey(true);

    private void OverlayHotkeyButton_Click(object sender, RoutedEventArgs e) => ConfigureHotkey(false);

    private void ClearCompactHotkeyButton_Click(object sender, RoutedEventArgs e) => ClearHotkey(true);

    private void ClearOverlayHotkeyButton_Click(object sender, RoutedEventArgs e) => ClearHotkey(false);

    private void DisplayModeSetting_Click(object sender, RoutedEventArgs e)
    {
        // Returns before either the save or the live window update, so loading values into these
        // check boxes has no side effects.
        if (_loadingSettings) return;
        if (sender == CompactAlwaysOnTopCheck)
        {
            SaveSetting("CompactAlwaysOnTop", CompactAlwaysOnTopCheck.IsChecked == true);
            if (_compactWindow is not null) _compactWindow.Topmost = CompactAlwaysOnTopCheck.IsChecked == true;
        }
        else if (sender == OverlayAlwaysOnTopCheck)
        {
            SaveSetting("OverlayAlwaysOnTop", OverlayAlwaysOnTopCheck.IsChecked == true);
            if (_overlayWindow is not null) _overlayWindow.Topmost = OverlayAlwaysOnTopCheck.IsChecked == true;
        }
        else if (sender == OverlayLockPositionCheck)
        {
            // Only saved here, with no live change to the overlay.
            SaveSetting("OverlayLockPosition", OverlayLockPositionCheck.IsChecked == true);
        }
        else if (sender == OverlayClickThroughCheck)
        {
            SaveSetting("OverlayClickThrough", OverlayClickThroughCheck.IsChecked == true);
            ApplyOverlayInteractionStyle();
            // The tray menu is rebuilt so that its entries match the new click-through state.
            BuildTrayMenu();
        }
        else if (sender == MiniGraphsCheck)
        {
            SaveSetting("MiniGraphs", MiniGraphsCheck.IsChecked == true);
            UpdateCompanionGraphVisibility();
        }
        else if (sender == ShowFpsCheck)
        {
            SaveSetting("ShowFps", ShowFpsCheck.IsChecked == true);
            UpdateCompanionMetricVisibility();
            // Toggling FPS also starts or stops FPS monitoring and refreshes its support status,
            // besides changing what is shown.
            UpdateFpsMonitorState();
            UpdateFpsSupportStatus();
        }
        else if (sender == ShowCpuMetricCheck)
        {
            SaveSetting("ShowCpuMetric", ShowCpuMetricCheck.IsChecked == true);
            UpdateCompanionMetricVisibility();
        }
        else if (sender == ShowGpuMetricCheck)
        {
            SaveSetting("ShowGpuMetric", ShowGpuMetricCheck.IsChecked == true);
            UpdateCompanionMetricVisibility();
        }
        else if (sender == ShowRamMetricCheck)
        {
            SaveSetting("ShowRamMetric", ShowRamMetricCheck.IsChecked == true);
            UpdateCompanionMetricVisibility();
        }
        else if (sender == ShowNetworkMetricCheck)
        {
            SaveSetting("ShowNetworkMetric", ShowNetworkMetricCheck.IsChecked == true);
            UpdateCompanionMetricVisibility();
        }
    }

    private void OverlayOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (FindName("OverlayOpacityValueText") is TextBlock text) text.Text = $"{e.NewValue:0}%";
        // Uses the same 0.55–1.0 clamp as ApplySettingValues.
        if (_overlayWindow is not null) _overlayWindow.Opacity = Math.Clamp(e.NewValue / 100.0, 0.55, 1.0);
        SaveSetting("OverlayOpacity", e.NewValue.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Adds or removes the per-user Run entry. It returns true on success and false when the key
    /// cannot be opened or an error occurs. showError false suppresses the message box.
    /// </summary>
    private bool UpdateStartupRegistration(bool enabled, bool showError = true)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            if (key is null) return false;
            if (!enabled)
            {
                // With throwOnMissingValue set to false, disabling succeeds even if no entry
                // exists.
                key.DeleteValue("BridaTec", false);
                return true;
            }
            var processPath = Environment.ProcessPath;
            // This exception lands in the catch below, so the user sees it as a normal startup
            // error.
            if (string.IsNullOrWhiteSpace(processPath) || !File.Exists(processPath))
                throw new InvalidOperationException("BridaTec could not determine its executable path.");
            var startMinimized = StartMinimizedCheck?.IsChecked == true ? " --minimized" : "";
            // The path is quoted so that spaces in it are read as one argument, and the optional
            // flag follows the closing quote.
            key.SetValue("BridaTec", $"\"{processPath}\"{startMinimized}");
            return true;
        }
        catch (Exception ex)
        {
            // The dialog text is in Polish under pl-PL and in English otherwise, and the exception
            // message is appended after a blank line.
            if (showError)
                ShowSysMessage(_language == "pl-PL" ? "Nie można ustawić autostartu" : "Unable to configure startup",
                    (_language == "pl-PL" ? "BridaTec nie mógł zaktualizować autostartu.\n\n" : "BridaTec could not update its startup entry.\n\n") + ex.Message, "OK");
            return false;
        }
    }
}
