/*
 * Holds settings handlers, the built-in UI strings for English (UK) and Polish, and the theme
 * colour plumbing. Theme colours are hex strings on ThemePalette properties: ApplyThemePalette
 * turns each into a frozen brush stored in application resources under the property's name, where
 * resource references pick it up, and ThemeBrush reads one colour from the current palette on
 * demand. Language_Toggled re-applies each language-dependent text, combo label and graph range
 * after a switch.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Records "Compact" as the last display mode, the same value as StartupDisplayModeCombo's
    /// Compact tag, and stops the click from bubbling.
    /// </summary>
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
        // A missing selection or tag falls back to "Normal"; the last argument is true only when
        // the overlay window exists and is visible.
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

    // Sibling keys beside UpdateChecker's Software\BridaTec\Updates: every subkey of Profiles is a profile and of Themes a theme.
    private const string SettingsRegistryPath = @"Software\BridaTec\Settings";
    private const string ProfilesRegistryPath = @"Software\BridaTec\Profiles";
    private const string ThemesRegistryPath = @"Software\BridaTec\Themes";
    private const string LanguageRegistryPath = @"Software\BridaTec\Language";

    private bool _applyingThemeSelection;
    private bool _applyingOverlaySizeSelection;

    /// <summary>
    /// Outer keys are the LanguageCombo tags, and inner keys include the navigation Tags; both
    /// tables hold the same 28 keys, so a new key must go into each.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Languages = new()
    {
        ["en-GB"] = new()
        {
            ["Dashboard"] = "Dashboard",
            ["Performance"] = "Performance",
            ["Processes"] = "Processes",
            ["Storage"] = "Storage",
            ["Network"] = "Network",
            ["Users"] = "Users",
            ["SystemInfo"] = "System Info",
            ["Settings"] = "Settings",
            ["SettingsDescription"] = "Monitoring, language, display modes and alerts.",
            ["MonitoringInterval"] = "Polling Interval",
            ["MonitoringDescription"] = "How often BridaTec asks the hardware service for new readings.",
            ["Language"] = "Language",
            ["LanguageDescription"] = "The language of the application.",
            ["ProcessesDescription"] = "Running processes with their CPU, memory and thread use.",
            ["SearchProcesses"] = "Search processes...",
            ["CpuThreshold"] = "CPU above",
            ["Refresh"] = "Refresh",
            ["Process"] = "Process",
            ["Cpu"] = "CPU",
            ["Memory"] = "Memory",
            ["Threads"] = "Threads",
            ["All"] = "All",
            ["GreetingMorning"] = "Good morning",
            ["GreetingAfternoon"] = "Good afternoon",
            ["GreetingEvening"] = "Good evening",
            ["EndSelected"] = "End selected",
            ["EndProcess"] = "End process",
            ["ProtectedProcess"] = "Protected process",
        },
        ["pl-PL"] = new()
        {
            ["Dashboard"] = "Panel",
            ["Performance"] = "Wydajność",
            ["Processes"] = "Procesy",
            ["Storage"] = "Dyski",
            ["Network"] = "Sieć",
            ["Users"] = "Użytkownicy",
            ["SystemInfo"] = "Informacje o systemie",
            ["Settings"] = "Ustawienia",
            ["SettingsDescription"] = "Monitorowanie, język, tryby wyświetlania i alerty.",
            ["MonitoringInterval"] = "Interwał odświeżania",
            ["MonitoringDescription"] = "Jak często BridaTec pobiera nowe odczyty z usługi sprzętowej.",
            ["Language"] = "Język",
            ["LanguageDescription"] = "Język aplikacji.",
            ["ProcessesDescription"] = "Uruchomione procesy z użyciem procesora, pamięci i wątków.",
            ["SearchProcesses"] = "Szukaj procesów...",
            ["CpuThreshold"] = "CPU powyżej",
            ["Refresh"] = "Odśwież",
            ["Process"] = "Proces",
            ["Cpu"] = "Procesor",
            ["Memory"] = "Pamięć",
            ["Threads"] = "Wątki",
            ["All"] = "Wszystkie",
            ["GreetingMorning"] = "Dzień dobry",
            ["GreetingAfternoon"] = "Dzień dobry",
            ["GreetingEvening"] = "Dobry wieczór",
            ["EndSelected"] = "Zakończ wybrane",
            ["EndProcess"] = "Zakończ proces",
            ["ProtectedProcess"] = "Proces chroniony",
        },
    };

    /// <summary>
    /// Finds the ThemePalette property named by key through reflection; an unknown key, or a value
    /// that is null or not a string, yields a transparent brush instead of throwing.
    /// </summary>
    internal Brush ThemeBrush(string key) =>
        ParseThemeBrush(typeof(ThemePalette).GetProperty(key)?.GetValue(_currentThemePalette) as string ?? "#00000000");

    private void ApplyThemePalette(ThemePalette palette)
    {
        _currentThemePalette = palette;
        // Every public ThemePalette property is cast to string, so each must be one; the resource
        // key is the property name.
        foreach (var property in typeof(ThemePalette).GetProperties())
            Application.Current.Resources[property.Name] = ParseThemeBrush((string)property.GetValue(palette)!);
        // The tray menu is rebuilt only once it exists, so that it takes on the new colours.
        if (_trayMenu != null) BuildTrayMenu();
    }

    private static bool TryParseThemeColour(string text, out Color color, out string hex)
    {
        color = Colors.Transparent;
        // Trims, drops any leading '#', uppercases and re-adds one: " 1e90ff" becomes "#1E90FF",
        // and null becomes "#", which the length check rejects.
        hex = "#" + (text ?? "").Trim().TrimStart('#').ToUpperInvariant();
        // Length 7 is #RRGGBB and 9 is #AARRGGBB; checking the digits first means
        // ConvertFromString only ever sees well-formed text. hex is set even when false is
        // returned.
        if (hex.Length is not (7 or 9) || !hex.Skip(1).All(char.IsAsciiHexDigit))
            return false;
        color = (Color)ColorConverter.ConvertFromString(hex);
        return true;
    }

    /// <summary>
    /// Returns the canonical form, so "abc123" gives "#ABC123", and throws FormatException carrying
    /// the input for anything else, including three-digit shorthand like "#FFF".
    /// </summary>
    private static string NormaliseThemeColour(string text) =>
        TryParseThemeColour(text, out _, out var hex) ? hex : throw new FormatException(text);

    private static SolidColorBrush ParseThemeBrush(string text)
    {
        // The result is ignored: unparseable text leaves the colour transparent. Freezing makes
        // the brush immutable and usable from any thread.
        TryParseThemeColour(text, out var color, out _);
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Sets the same header text Language_Toggled sets, without the rest of its refresh.
    /// </summary>
    private void RefreshActiveProfileDisplay() => ActiveProfileText.Text = LocalizeLiteral(_activeProfile);

    // The header clock, in the chosen language's culture and the notification centre's format.
    private void UpdateLocalizedClock() =>
        HeaderDateTimeText.Text = DateTime.Now.ToString("dd MMM yyyy  HH:mm", CultureInfo.GetCultureInfo(_language));
}
