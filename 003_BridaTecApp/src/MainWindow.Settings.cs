using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow
{
    private void SwitchToCompactModeButton_Click(object sender, RoutedEventArgs e)
    {
        SetLastDisplayMode("Compact");
        e.Handled = true;
    }

    private void SwitchToOverlayModeButton_Click(object sender, RoutedEventArgs e)
    {
        SetLastDisplayMode("Overlay");
        e.Handled = true;
    }

    private void OverlaySizeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ApplyOverlaySize((OverlaySizeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "Normal", true, _overlayWindow?.IsVisible == true);
    }

    private void Language_Toggled(object sender, RoutedEventArgs e)
    {
        if (ActiveProfileText is null)
        {
            return;
        }

        ActiveProfileText.Text = LocalizeLiteral(_activeProfile);
        UpdateGreeting();
        ApplySettingValues();
        ApplyComboLocalization(CloseBehaviourCombo);
        ApplyComboLocalization(StartupDisplayModeCombo);
        ApplyComboLocalization(OverlaySizeCombo);
        UpdateFpsSupportStatus();
        UpdateHotkeyButtonLabels();
        RefreshActivityGraphRange();
    }

}
