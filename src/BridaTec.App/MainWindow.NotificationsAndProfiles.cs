/*
 * Builds the modal notifications dialog and manages monitoring profiles, each kept as a subkey of
 * ProfilesRegistryPath under the current user, with the root key's ActiveProfile value naming the
 * one in use. A profile key holds invariant-culture values for the monitoring interval, process
 * refresh, CPU, GPU and RAM alert thresholds and the hardware-alerts flag, plus an optional
 * Description. CaptureCurrentProfile snapshots the live settings controls for SaveProfile, and
 * ApplyProfile writes a stored key back into those controls, applies and persists them, and posts
 * a notification. Copy, rename, delete and the editor dialog work directly on the same registry
 * keys, and nearly every registry call swallows its exceptions and falls back to "Default Profile"
 * or an empty result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using Microsoft.Win32;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Lays the dialog out in three rows: a header with title, "Clear all" and close buttons, a
    /// one-pixel separator, and a scrolling list that NotificationCenterState.Render fills.
    /// </summary>
    private void ShowNotificationsWindow()
    {
        // The language is read once, so the dialog's text stays in the language that was active
        // when it opened.
        bool polish = _language == "pl-PL";
        Window window = CreateToolWindow(polish ? "Powiadomienia" : "Notifications", 580, 610);

        Grid content = new()
        {
            Margin = new Thickness(22)
        };

        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The third row has star height, so the notification list takes whatever height the header
        // and separator leave.
        content.RowDefinitions.Add(new RowDefinition());

        Grid headerGrid = new()
        {
            Margin = new Thickness(0, 0, 0, 5)
        };
        // The title column stretches and the two button columns size to their buttons, which keeps
        // the buttons on the right edge.
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        StackPanel headerText = new();

        headerText.Children.Add(new TextBlock
        {
            Text = polish ? "Powiadomienia" : "Notifications",
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("TextPrimary")
        });

        headerText.Children.Add(new TextBlock
        {
            Text = polish
                ? "Ostrzeżenia sprzętowe i aktywność BridaTec."
                : "Hardware warnings and BridaTec activity.",
            FontSize = 12,
            Foreground = ThemeBrush("TextSecondary"),
            Margin = new Thickness(0, 4, 0, 0)
        });

        headerGrid.Children.Add(headerText);

        Button clear = MakeToolButton(polish ? "Wyczyść" : "Clear all");
        clear.Width = 86;
        clear.Height = 34;
        clear.Padding = new Thickness(12, 0, 12, 0);
        clear.Margin = new Thickness(12, 0, 0, 0);
        clear.VerticalAlignment = VerticalAlignment.Top;

        // Makes the button hit-testable when it sits inside a WindowChrome caption region, where
        // clicks would otherwise act on the window frame.
        WindowChrome.SetIsHitTestVisibleInChrome(clear, true);

        Grid.SetColumn(clear, 1);
        headerGrid.Children.Add(clear);

        Button close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();

        Grid.SetColumn(close, 2);
        headerGrid.Children.Add(close);

        content.Children.Add(headerGrid);

        Border separator = new()
        {
            Height = 1,
            Background = ThemeBrush("PanelBorder"),
            Margin = new Thickness(0, 12, 0, 14)
        };

        Grid.SetRow(separator, 1);
        content.Children.Add(separator);

        StackPanel stack = new();

        // One NotificationCenterState holds the stack and clear button that rendering needs; the
        // local Render wraps it so the clear handler and _refreshNotificationsView share the same
        // delegate.
        var center = new NotificationCenterState { owner = this, stack = stack, clear = clear, polish = polish };
        void Render() => center.Render();

        // Clearing empties the list, saves the empty list, redraws, then updates the indicator, so
        // the stored list, the view and the badge agree.
        clear.Click += (_, _) =>
        {
            _notifications.Clear();
            SaveNotifications();
            Render();
            UpdateNotificationIndicator();
        };

        ScrollViewer scroll = new()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = stack
        };

        Grid.SetRow(scroll, 2);
        content.Children.Add(scroll);

        window.Content = content;

        // Opening the window counts as reading everything: each entry is replaced by a copy with
        // Read set, using an index loop because foreach cannot assign list elements.
        for (int index = 0; index < _notifications.Count; index++)
        {
            _notifications[index] = _notifications[index] with { Read = true };
        }

        // The read state is saved and the indicator refreshed before the first render, so the
        // unread badge clears as the list appears.
        SaveNotifications();
        UpdateNotificationIndicator();
        Render();

        // While the dialog is open, other code can call _refreshNotificationsView to redraw this
        // list; it is reset both in Closed and after ShowDialog returns, so no caller reaches a
        // closed window's stack.
        _refreshNotificationsView = Render;
        window.Closed += (_, _) => _refreshNotificationsView = null;

        // ShowDialog blocks until the window closes.
        window.ShowDialog();
        _refreshNotificationsView = null;
    }
    private void ProfileButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ShowProfilesWindow();
    }

    /// <summary>
    /// Resolves _activeProfile at startup: ActiveProfile is read (default "Default Profile"), the
    /// default profile is created if missing, the presets are ensured, and a name whose key is gone
    /// is replaced by the default and written back. Any registry error leaves the default name, and
    /// the display is refreshed in every case.
    /// </summary>
    private void LoadActiveProfileName()
    {
        try
        {
            using RegistryKey? root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);

            _activeProfile = root?.GetValue("ActiveProfile")?.ToString() ?? "Default Profile";

            using RegistryKey? defaultProfile = root?.OpenSubKey("Default Profile");
            if (defaultProfile == null)
            {
                // SaveProfile captures the current controls, so a newly created default profile
                // holds whatever settings the controls have at this moment.
                SaveProfile("Default Profile");
            }

            // Runs before the existence check below, so that check sees whatever keys it writes.
            EnsureBuiltInProfiles();

            using RegistryKey? selected = root?.OpenSubKey(_activeProfile);

            // The stored name has no key, for example after it was deleted outside the app, so the
            // default is selected and persisted.
            if (selected == null)
            {
                _activeProfile = "Default Profile";
                root?.SetValue("ActiveProfile", _activeProfile);
            }
        }
        catch
        {
            _activeProfile = "Default Profile";
        }

        RefreshActiveProfileDisplay();
    }

    /// <summary>
    /// Runs on each LoadActiveProfileName; errors are swallowed so startup continues without the
    /// presets.
    /// </summary>
    private void EnsureBuiltInProfiles()
    {
        try
        {
            using RegistryKey? root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);

            if (root == null)
            {
                return;
            }

            WriteMonitoringValues(root, "Balanced", 1.0, 1.5, true, 85, 85, 90);
            WriteMonitoringValues(root, "Performance", 0.5, 0.75, true, 90, 90, 92);
        }
        catch
        {
        }
    }
    /// <summary>
    /// Returns "Default Profile" first and the other subkey names after it in default string order.
    /// Example: subkeys Performance, default profile, Balanced give Default Profile, Balanced,
    /// Performance. The default name is present even when the registry cannot be read.
    /// </summary>
    private List<string> GetProfiles()
    {
        List<string> names = ["Default Profile"];

        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);

            if (key != null)
            {
                // The case-insensitive filter drops a stored key whose name differs from "Default
                // Profile" only in case, so the list never shows it twice.
                names.AddRange(key.GetSubKeyNames()
                    .Where(n => !string.Equals(
                        n,
                        "Default Profile",
                        StringComparison.OrdinalIgnoreCase)));
            }
        }
        catch
        {
        }

        return names
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n == "Default Profile" ? 0 : 1)
            .ThenBy(n => n)
            .ToList();
    }

    /// <summary>
    /// Snapshots the live settings as invariant-culture strings, so 0.5 is stored as "0.5" in every
    /// locale; the interval is 1 when no sensor timer exists yet, and an indeterminate checkbox is
    /// stored as "False".
    /// </summary>
    private Dictionary<string, string> CaptureCurrentProfile()
        => new()
        {
            ["MonitoringInterval"] = (_sensorTimer?.Interval.TotalSeconds ?? 1)
                .ToString(CultureInfo.InvariantCulture),

            ["ProcessRefreshSeconds"] = ProcessRefreshSlider.Value
                .ToString(CultureInfo.InvariantCulture),

            ["CpuAlert"] = CpuAlertSlider.Value
                .ToString(CultureInfo.InvariantCulture),

            ["GpuAlert"] = GpuAlertSlider.Value
                .ToString(CultureInfo.InvariantCulture),

            ["RamAlert"] = RamAlertSlider.Value
                .ToString(CultureInfo.InvariantCulture),

            ["HardwareAlerts"] = (HardwareAlertsCheck.IsChecked == true).ToString()
        };

    /// <summary>
    /// Compared case-insensitively, as registry key names are.
    /// </summary>
    private static bool IsBuiltInProfile(string name) =>
        string.Equals(name, "Default Profile", StringComparison.OrdinalIgnoreCase)
        || string.Equals(name, "Balanced", StringComparison.OrdinalIgnoreCase)
        || string.Equals(name, "Performance", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Opens the root read-only without creating it; a missing root or a registry error both count
    /// as not existing.
    /// </summary>
    private bool ProfileExists(string name)
    {
        try
        {
            using var root = Registry.CurrentUser.OpenSubKey(ProfilesRegistryPath);
            // The == true comparison turns the null from a missing root into false.
            return root?.GetSubKeyNames().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) == true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the trimmed name to use, or null when rejected: blank, longer than 64 characters,
    /// containing a slash or backslash, or clashing with a built-in or existing profile. Keeping
    /// the current name in any case is allowed, e.g. "  Gaming " with currentName "gaming" returns
    /// "Gaming".
    /// </summary>
    private string? ValidateProfileName(string requested, string? currentName = null)
    {
        string trimmed = requested?.Trim() ?? "";

        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return null;
        }

        // A backslash in a subkey name would be read by the registry as a nested key path.
        if (trimmed.Length > 64 || trimmed.Contains('\\') || trimmed.Contains('/'))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(currentName)
            && string.Equals(trimmed, currentName, StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        if (IsBuiltInProfile(trimmed) || ProfileExists(trimmed))
        {
            return null;
        }

        return trimmed;
    }

    /// <summary>
    /// Copies the top-level values of one profile key into a new key, keeping each value's registry
    /// kind. It returns false when the root or source is missing, the destination already exists,
    /// or any registry call throws.
    /// </summary>
    private bool CopyProfileData(string sourceName, string destinationName)
    {
        try
        {
            using RegistryKey? root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            using RegistryKey? source = root?.OpenSubKey(sourceName);

            if (root == null || source == null)
            {
                return false;
            }

            using RegistryKey? existingDestination = root.OpenSubKey(destinationName);

            // Refusing an existing destination keeps a copy from merging into or overwriting
            // another profile.
            if (existingDestination != null)
            {
                return false;
            }

            using RegistryKey? destination = root.CreateSubKey(destinationName);

            if (destination == null)
            {
                return false;
            }

            foreach (string valueName in source.GetValueNames())
            {
                object? value = source.GetValue(valueName);

                if (value != null)
                {
                    destination.SetValue(valueName, value, source.GetValueKind(valueName));
                }
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A rename is a copy followed by deleting the old key tree; if the renamed profile is active,
    /// the ActiveProfile value and the on-screen name follow it.
    /// </summary>
    private bool RenameProfileData(string oldName, string newName)
    {
        if (!CopyProfileData(oldName, newName))
        {
            return false;
        }

        try
        {
            using RegistryKey? root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            root?.DeleteSubKeyTree(oldName, false);

            if (string.Equals(_activeProfile, oldName, StringComparison.OrdinalIgnoreCase))
            {
                _activeProfile = newName;
                root?.SetValue("ActiveProfile", newName);

                // The text is updated only if an element with that name exists in the window.
                if (FindName("ActiveProfileText") is TextBlock activeProfile)
                {
                    activeProfile.Text = newName;
                }
            }

            return true;
        }
        catch
        {
            // Removes the new copy after a failure, so a failed rename does not leave the profile
            // under both names.
            try
            {
                using RegistryKey? root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
                root?.DeleteSubKeyTree(newName, false);
            }
            catch
            {
            }

            return false;
        }
    }
    /// <summary>
    /// Creates or overwrites the named key with the captured values; values outside the capture,
    /// such as Description, are left alone. A blank name is ignored and registry errors are
    /// swallowed.
    /// </summary>
    private void SaveProfile(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        try
        {
            using var root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            using var key = root?.CreateSubKey(name);

            if (key == null)
            {
                return;
            }

            foreach (var pair in CaptureCurrentProfile())
            {
                key.SetValue(pair.Key, pair.Value);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Creates the profile key if it does not exist, then stores the text; errors are swallowed.
    /// </summary>
    private void SetProfileDescription(string name, string description)
    {
        try
        {
            using var root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            using var key = root?.CreateSubKey(name);

            key?.SetValue("Description", description);
        }
        catch
        {
        }
    }

    /// <summary>
    /// The three built-in names, matched case-sensitively, get fixed localized text and any stored
    /// Description is ignored; other profiles get their stored Description, or generic text when it
    /// is blank or unreadable.
    /// </summary>
    private string GetProfileDescription(string name)
    {
        if (name == "Default Profile")
            return _language == "pl-PL"
                ? "Standardowa konfiguracja BridaTec."
                : "Your standard BridaTec configuration.";

        if (name == "Balanced")
            return _language == "pl-PL"
                ? "Zrównoważone odświeżanie i standardowe alerty sprzętowe."
                : "Balanced refresh rate with normal hardware warnings.";

        if (name == "Performance")
            return _language == "pl-PL"
                ? "Szybsze odświeżanie do aktywnego monitorowania systemu."
                : "Faster monitoring refresh for active system monitoring.";

        try
        {
            using var root = Registry.CurrentUser.OpenSubKey(ProfilesRegistryPath);
            using var key = root?.OpenSubKey(name);

            string? saved = key?.GetValue("Description")?.ToString();

            if (!string.IsNullOrWhiteSpace(saved))
                return saved;
        }
        catch
        {
        }

        return _language == "pl-PL"
            ? "Zapisana niestandardowa konfiguracja BridaTec."
            : "Custom saved BridaTec configuration.";
    }

    /// <summary>
    /// Loads a profile into the live settings. An unknown name falls back to "Default Profile"
    /// once; if that key is also missing the method returns without changes, which ends the
    /// recursion.
    /// </summary>
    private void ApplyProfile(string name)
    {
        try
        {
            using var root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            using var key = root?.OpenSubKey(name);

            if (key == null)
            {
                if (!string.Equals(name, "Default Profile", StringComparison.OrdinalIgnoreCase))
                {
                    ApplyProfile("Default Profile");
                }

                return;
            }
            // Raised while the controls are written from the key and lowered before
            // ApplySettingValues; the catch lowers it too, so an exception cannot leave it set.
            _loadingSettings = true;
            // A missing interval keeps the timer's current value, or 1 second when there is no
            // timer.
            double interval = ReadSettingDouble(key, "MonitoringInterval", _sensorTimer?.Interval.TotalSeconds ?? 1);

            if (_sensorTimer != null)
            {
                _sensorTimer.Interval = TimeSpan.FromSeconds(interval);
            }

            // Tries the exact tag first (2 gives "2", 0.5 gives "0.5"); if that selects nothing,
            // it retries with the whole-number form, so 1.5 becomes "2" and 0.75 becomes "1".
            SelectComboTag(PollingIntervalCombo, interval.ToString("0.###", CultureInfo.InvariantCulture));

            if (PollingIntervalCombo.SelectedItem == null)
            {
                SelectComboTag(PollingIntervalCombo, interval.ToString("0", CultureInfo.InvariantCulture));
            }

            ProcessRefreshSlider.Value = ReadSettingDouble(
                key,
                "ProcessRefreshSeconds",
                ProcessRefreshSlider.Value);

            CpuAlertSlider.Value = ReadSettingDouble(
                key,
                "CpuAlert",
                CpuAlertSlider.Value);

            GpuAlertSlider.Value = ReadSettingDouble(
                key,
                "GpuAlert",
                GpuAlertSlider.Value);

            RamAlertSlider.Value = ReadSettingDouble(
                key,
                "RamAlert",
                RamAlertSlider.Value);

            HardwareAlertsCheck.IsChecked = ReadSettingBool(
                key,
                "HardwareAlerts",
                HardwareAlertsCheck.IsChecked == true);
            _loadingSettings = false;
            ApplySettingValues();
            SyncComboDisplay(PollingIntervalCombo);
            // The alert flags are cleared so a warning raised under the old thresholds does not
            // carry over, and the latest snapshot is checked against the new thresholds at once
            // instead of waiting for the next reading.
            _alertCpuActive = _alertGpuActive = _alertRamActive = false;

            if (HardwareAlertsCheck.IsChecked == true && _latestSensorSnapshot != null)
            {
                EvaluateHardwareAlerts(_latestSensorSnapshot);
            }

            // The active name changes only after every value loaded, and it is persisted before
            // the display refresh and settings save.
            _activeProfile = name;
            root?.SetValue("ActiveProfile", name);

            RefreshActiveProfileDisplay();
            PersistCurrentSettings();
            AddNotification(
                _language == "pl-PL" ? "Profil zastosowany" : "Profile applied",
                _language == "pl-PL" ? $"Profil {name} jest teraz aktywny." : $"{name} is now active.",
                "Info",
                true);
        }
        catch
        {
            _loadingSettings = false;
        }
    }

    /// <summary>
    /// Built-in profiles are never deleted. A registry error aborts without switching profiles;
    /// deleting the active profile switches to "Default Profile", which is why deletingActive is
    /// computed before the key is removed.
    /// </summary>
    private void DeleteProfile(string name)
    {
        if (IsBuiltInProfile(name))
        {
            return;
        }

        bool deletingActive = string.Equals(_activeProfile, name, StringComparison.OrdinalIgnoreCase);

        try
        {
            using var root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
            root?.DeleteSubKeyTree(name, false);
        }
        catch
        {
            return;
        }

        if (deletingActive)
        {
            ApplyProfile("Default Profile");
        }
    }
    /// <summary>
    /// Formats a one-line summary from the stored values, using 1 s, 1.5 s and alerts on for
    /// missing values; e.g. interval 1, refresh 1.5 and alerts on give "Monitoring: 1s  •
    /// Processes: 1.5s  •  Alerts: On". A missing key or a registry error gives an empty string.
    /// </summary>
    private string GetProfileSummary(string name)
    {
        try
        {
            using var root = Registry.CurrentUser.OpenSubKey(ProfilesRegistryPath);
            using var key = root?.OpenSubKey(name);

            if (key == null)
            {
                return "";
            }

            double interval = ReadSettingDouble(key, "MonitoringInterval", 1.0);
            double refresh = ReadSettingDouble(key, "ProcessRefreshSeconds", 1.5);
            bool alerts = ReadSettingBool(key, "HardwareAlerts", true);

            return _language == "pl-PL"
                ? $"Monitoring: {interval:0.#} s  •  Procesy: {refresh:0.#} s  •  Alerty: {(alerts ? "włączone" : "wyłączone")}"
                : $"Monitoring: {interval:0.#}s  •  Processes: {refresh:0.#}s  •  Alerts: {(alerts ? "On" : "Off")}";
        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Edits a custom profile in a modal dialog and returns true only when Save completes.
    /// Built-ins are refused with a message, and if the key cannot be opened the method returns
    /// false without showing the window.
    /// </summary>
    private bool ShowProfileEditor(string name)
    {
        if (IsBuiltInProfile(name))
        {
            ShowSysMessage(
                _language == "pl-PL" ? "Profil wbudowany" : "Built-in profile",
                _language == "pl-PL"
                    ? "Profile wbudowane są stałymi ustawieniami BridaTec. Zduplikuj profil, aby utworzyć własną wersję."
                    : "Built-in profiles are fixed BridaTec presets. Duplicate one to create your own editable version.",
                "OK");

            return false;
        }

        Window window = CreateToolWindow(
            (_language == "pl-PL" ? "Edytuj profil — " : "Edit profile — ") + name,
            600,
            650);

        ScrollViewer scroll = new()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        StackPanel panel = new()
        {
            Margin = new Thickness(24)
        };

        scroll.Content = panel;

        Grid header = new()
        {
            Margin = new Thickness(0, 0, 0, 18)
        };

        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        header.Children.Add(new TextBlock
        {
            Text = name,
            FontSize = 23,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("TextPrimary")
        });

        Button close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();

        Grid.SetColumn(close, 1);
        header.Children.Add(close);

        panel.Children.Add(header);

        // The key is opened writable and stays open for the dialog's lifetime, because the Save
        // handler writes into it; the using disposes it when the method returns.
        using var root = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath);
        using var key = root?.OpenSubKey(name, writable: true);

        if (key == null)
        {
            return false;
        }

        // Defaults here are used only when a value is absent from the key.
        double interval = ReadSettingDouble(key, "MonitoringInterval", 1);
        double refresh = ReadSettingDouble(key, "ProcessRefreshSeconds", 1.5);
        double cpu = ReadSettingDouble(key, "CpuAlert", 85);
        double gpu = ReadSettingDouble(key, "GpuAlert", 85);
        double ram = ReadSettingDouble(key, "RamAlert", 90);
        bool alerts = ReadSettingBool(key, "HardwareAlerts", true);

        string description = GetProfileDescription(name);
        var editor = new ProfileEditorState { window = window, panel = panel, owner = this };

        TextBox descriptionBox = editor.AddTextField(
            _language == "pl-PL" ? "Opis" : "Description",
            description);

        Slider monitorSlider = editor.AddSlider(
            _language == "pl-PL" ? "Interwał monitorowania" : "Monitoring interval",
            0.5,
            5.0,
            interval,
            " s");
        // The interval slider offers only the settings combo's intervals.
        monitorSlider.Ticks = new System.Windows.Media.DoubleCollection(PollingIntervalCombo.Items.OfType<ComboBoxItem>()
            .Select(item => double.Parse((string)item.Tag, CultureInfo.InvariantCulture)));

        Slider refreshSlider = editor.AddSlider(
            _language == "pl-PL" ? "Odświeżanie procesów" : "Process refresh",
            0.5,
            5.0,
            refresh,
            " s");

        // WPF sliders coerce Value into their range, so a stored CpuAlert of 50 shows as 60 and is
        // saved as 60.
        Slider cpuSlider = editor.AddSlider(
            _language == "pl-PL" ? "Alert temperatury CPU" : "CPU temperature alert",
            60,
            100,
            cpu,
            "°C");

        Slider gpuSlider = editor.AddSlider(
            _language == "pl-PL" ? "Alert temperatury GPU" : "GPU temperature alert",
            60,
            100,
            gpu,
            "°C");

        Slider ramSlider = editor.AddSlider(
            _language == "pl-PL" ? "Alert użycia RAM" : "RAM usage alert",
            50,
            100,
            ram,
            "%");

        StackPanel alertsRow = new()
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(0, 15, 0, 0)
        };

        CheckBox alertsCheck = new CheckBox
        {
            IsChecked = alerts,
            Style = (Style)FindResource("SysProcessCheckBoxStyle"),
            VerticalAlignment = VerticalAlignment.Center
        };

        alertsRow.Children.Add(alertsCheck);

        alertsRow.Children.Add(new TextBlock
        {
            Text = _language == "pl-PL"
                ? "Włącz alerty sprzętowe"
                : "Enable hardware alerts",
            Foreground = ThemeBrush("TextPrimary"),
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        });

        panel.Children.Add(alertsRow);

        StackPanel actions = new()
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 22, 0, 0)
        };

        Button cancel = MakeToolButton(_language == "pl-PL" ? "Anuluj" : "Cancel");
        Button save = MakeToolButton(_language == "pl-PL" ? "Zapisz profil" : "Save profile");

        actions.Children.Add(cancel);
        actions.Children.Add(save);

        panel.Children.Add(actions);

        // Set by the Save handler just before it closes the window, and returned once ShowDialog
        // comes back; Cancel, Escape or the close button leave it false.
        bool saved = false;

        cancel.Click += (_, _) => window.Close();

        save.Click += (_, _) =>
        {
            string? newName = name;

            if (newName == null)
            {
                ShowSysMessage(
                    _language == "pl-PL" ? "Nazwa profilu" : "Profile name",
                    _language == "pl-PL"
                        ? "Wpisz unikalną nazwę profilu bez \\ lub /."
                        : "Enter a unique profile name without \\ or /.",
                    "OK");

                return;
            }

            // Values are written straight into the open key as invariant-culture strings, matching
            // the format CaptureCurrentProfile uses.
            key.SetValue("MonitoringInterval", monitorSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("ProcessRefreshSeconds", refreshSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("CpuAlert", cpuSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("GpuAlert", gpuSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("RamAlert", ramSlider.Value.ToString(CultureInfo.InvariantCulture));
            key.SetValue("HardwareAlerts", alertsCheck.IsChecked == true);
            // A blank description box keeps the description shown when the editor opened, so a
            // profile without one gets the generic localized text stored.
            SetProfileDescription(name, string.IsNullOrWhiteSpace(descriptionBox.Text) ? description : descriptionBox.Text.Trim());

            if (!string.Equals(newName, name, StringComparison.OrdinalIgnoreCase))
            {
                if (!RenameProfileData(name, newName))
                {
                    ShowSysMessage(
                        _language == "pl-PL" ? "Nazwa profilu" : "Profile name",
                        _language == "pl-PL"
                            ? "Nie udało się zapisać profilu pod nową nazwą."
                            : "Could not save the profile with the new name.",
                        "OK");

                    return;
                }
            }

            // Refreshes the shown profile, since the saved one may be the active profile.
            RefreshActiveProfileDisplay();

            saved = true;
            window.Close();
        };

        // Escape closes without saving, so saved stays false.
        window.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                window.Close();
            }
        };

        window.Content = scroll;
        // Blocks until the dialog closes; the result reflects whether Save finished.
        window.ShowDialog();

        return saved;
    }
}
