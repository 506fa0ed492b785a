using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow
{
    private void ProcessRefreshSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        _settings.ProcessRefreshSeconds = (int)Math.Round(e.NewValue);
        UpdateInterfaceScaleText();
        if (_monitor is not null)
        {
            _monitor.IntervalSeconds = _settings.ProcessRefreshSeconds;
        }
    }

    private void InterfaceScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        _settings.DashboardScale = e.NewValue;
        if (InterfaceScaleValueText is not null)
        {
            InterfaceScaleValueText.Text = $"{_settings.DashboardScale:F2}x";
        }
        UpdateInterfaceScalePreview();
    }

    private void SwitchToCompactModeButton_Click(object sender, RoutedEventArgs e)
    {
        SetDisplayMode(SettingsDisplayModes.Compact);
        e.Handled = true;
    }

    private void SwitchToOverlayModeButton_Click(object sender, RoutedEventArgs e)
    {
        SetDisplayMode(SettingsDisplayModes.Overlay);
        e.Handled = true;
    }

    private void OpenCompactModeButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyDisplayModeNow(SettingsDisplayModes.Compact);
        e.Handled = true;
    }

    private void OpenOverlayModeButton_Click(object sender, RoutedEventArgs e)
    {
        ApplyDisplayModeNow(SettingsDisplayModes.Overlay);
        e.Handled = true;
    }

    private void CompactHotkeyButton_Click(object sender, RoutedEventArgs e)
    {
        BeginHotkeyCapture(HotkeyTargetCompact);
        e.Handled = true;
    }

    private void ClearCompactHotkeyButton_Click(object sender, RoutedEventArgs e)
    {
        _settings.CompactModeHotkey = null;
        UpdateHotkeyButtons();
        e.Handled = true;
    }

    private void OverlayHotkeyButton_Click(object sender, RoutedEventArgs e)
    {
        BeginHotkeyCapture(HotkeyTargetOverlay);
        e.Handled = true;
    }

    private void ClearOverlayHotkeyButton_Click(object sender, RoutedEventArgs e)
    {
        _settings.OverlayModeHotkey = null;
        UpdateHotkeyButtons();
        e.Handled = true;
    }

    private void OverlaySizeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _settings.OverlaySize = OverlaySizeCombo?.SelectedValue as string ?? SettingsDisplayModes.DefaultOverlaySize;
        ApplyDisplayModeNow(_settings.DisplayMode);
    }

    private void OverlayOpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        _settings.OverlayOpacity = Math.Round(e.NewValue, 2);
        OverlayOpacityValueText.Text = $"{_settings.OverlayOpacity:F2}";
        ApplyDisplayModeNow(_settings.DisplayMode);
    }

    private void DisplayModeSetting_Click(object sender, RoutedEventArgs e)
    {
        _settings.OverlayCompactCpu = ShowCpuMetricCheck?.IsChecked == true;
        _settings.OverlayCompactGpu = ShowGpuMetricCheck?.IsChecked == true;
        _settings.OverlayCompactRam = ShowRamMetricCheck?.IsChecked == true;
        _settings.OverlayCompactNetwork = ShowNetworkMetricCheck?.IsChecked == true;
        _settings.OverlayCompactFps = ShowFpsCheck?.IsChecked == true;
        _settings.CompactAlwaysOnTop = CompactAlwaysOnTopCheck?.IsChecked == true;
        _settings.OverlayAlwaysOnTop = OverlayAlwaysOnTopCheck?.IsChecked == true;
        _settings.OverlayLockPosition = OverlayLockPositionCheck?.IsChecked == true;
        _settings.OverlayClickThrough = OverlayClickThroughCheck?.IsChecked == true;
        _settings.OverlayMiniGraphs = MiniGraphsCheck?.IsChecked == true;

        ApplyDisplayModeNow(_settings.DisplayMode);
    }

    private void StartWithWindowsCheck_Click(object sender, RoutedEventArgs e)
    {
        SetStartWithWindows(StartWithWindowsCheck.IsChecked == true);
    }

    private void PollingIntervalCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PollingIntervalCombo.SelectedItem is ComboBoxItem { Tag: string value })
        {
            _settings.PollingInterval = value;
            UpdateInterfaceScaleText();
            _monitor?.ApplySettings(
                _settings.PollingInterval ?? "1 s",
                _settings.CpuAlertThreshold,
                _settings.GpuAlertThreshold,
                _settings.RamAlertThreshold);
        }
    }

    private void Language_Toggled(object sender, RoutedEventArgs e)
    {
        if (ActiveProfileText is null)
        {
            return;
        }

        var lang = _settings.Language ?? "pl";
        ActiveProfileText.Text = _settings.ActiveProfile is string profile ? LocalizeProfileName(profile, lang) : (lang == "en" ? "Manual" : "Ręczny");
        UpdateLocalizedClock();
        UpdateInterfaceScaleText();
        UpdateThresholdLabel();
        RefreshCloseBehaviourCombo();
        RefreshStartupDisplayModeCombo();
        RefreshOverlaySizeCombo();
        UpdateFpsSupportText();
        UpdateHotkeyButtons();
        UpdateActivityGraphs();
    }

}
