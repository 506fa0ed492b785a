using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using BridaTec.App.Services;
using MessageBox = System.Windows.MessageBox;
using BridaTecWindowsDpiScalingService = BridaTec.App.Services.WindowsDpiScalingService;

namespace BridaTec.App;

public partial class MainWindow
{
    private void NotificationButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        _notificationCount = 0;
        NotificationDot.Visibility = Visibility.Collapsed;

        var lang = _settings.Language ?? "pl";
        var isEn = string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase);
        string isolatedName = string.IsNullOrWhiteSpace(_lastIsolatedProcessName)
            ? (isEn ? "manually selected process" : "wybranego procesu")
            : _lastIsolatedProcessName;

        var message = string.IsNullOrWhiteSpace(_lastPerformanceSpikeMessage)
            ? (isEn
                ? $"No new performance warning.{Environment.NewLine}Last isolated process: {isolatedName}"
                : $"Brak nowego ostrzeżenia o wydajności.{Environment.NewLine}Ostatnio wycięty proces: {isolatedName}")
            : $"{_lastPerformanceSpikeMessage}{Environment.NewLine}{Environment.NewLine}{(isEn ? "Last isolated process:" : "Ostatnio wycięty proces:")} {isolatedName}";

        MessageBox.Show(message, isEn ? "BRIDATEC notification" : "Powiadomienie BRIDATEC", MessageBoxButton.OK, MessageBoxImage.Information);
        e.Handled = true;
    }

    private void ProfileButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var lang = _settings.Language ?? "pl";
        ActiveProfileText.Text = _settings.ActiveProfile is string profile ? LocalizeProfileName(profile, lang) : (lang == "en" ? "Manual" : "Ręczny");
        e.Handled = true;
    }

    private void SetMode(string mode, bool updateCombo)
    {
        _settings.ActiveMode = mode;
        _settings.ActiveProfile = null;
        WindowsOptimizationService.Apply(mode);

        if (updateCombo)
        {
            ProfileComboBox.SelectionChanged -= ProfileComboBox_SelectionChanged;
            ProfileComboBox.SelectedValue = mode;
            UpdateCombinedProfileHeader();
            ProfileComboBox.SelectionChanged += ProfileComboBox_SelectionChanged;
        }

    }

}
