/*
 * Lets the user capture, save and clear global hotkeys for the compact and overlay companion
 * windows, and restores the persisted app settings from the current user's registry.
 * ConfigureHotkey builds a modal capture dialog whose key presses only change local pending values
 * until Save hands them to TryApplyHotkey. RegisterConfiguredHotkeys and ClearHotkey bind or
 * release those hotkeys against the main window's Win32 handle and do nothing to Windows while
 * that handle does not exist yet. LoadAppSettings fills the controls and the hotkey, position and
 * mode fields from the registry, then applies them in one pass after the try block.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;

namespace BridaTec.App
{
    public partial class MainWindow
    {
        /// <summary>
        /// The compact flag picks which of the two hotkeys is edited. The stored fields are left
        /// untouched unless Save succeeds, so Cancel, Escape or closing the window keeps the
        /// current hotkey.
        /// </summary>
        private void ConfigureHotkey(bool compact)
        {
            // Only the exact tag "pl-PL" selects Polish text; any other language value falls back
            // to English.
            bool polish = _language == "pl-PL";
            string title = compact
                ? (polish ? "Skrót trybu kompaktowego" : "Compact Mode hotkey")
                : (polish ? "Skrót trybu nakładki" : "Overlay Mode hotkey");
            var window = CreateToolWindow(title, 520, 315);
            window.ResizeMode = ResizeMode.NoResize;

            var root = new Grid { Margin = new Thickness(24, 18, 24, 22) };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition());
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var top = new Grid();
            top.ColumnDefinitions.Add(new ColumnDefinition());
            top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            top.Children.Add(new TextBlock { Text = title, FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = ThemeBrush("TextPrimary"), VerticalAlignment = VerticalAlignment.Center });
            var close = MakePopupCloseButton();
            close.Click += (_, _) => window.Close();
            Grid.SetColumn(close, 1);
            top.Children.Add(close);
            root.Children.Add(top);

            var panel = new Border
            {
                Background = ThemeBrush("PopupBackground"),
                BorderBrush = ThemeBrush("PanelBorder"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(9),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 16, 0, 17)
            };
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = polish
                    ? "Naciśnij wybrany klawisz lub kombinację, np. K, ALT + K albo CTRL + SHIFT + O."
                    : "Press the key or combination you want, for example K, ALT + K or CTRL + SHIFT + O.",
                TextWrapping = TextWrapping.Wrap,
                Foreground = ThemeBrush("TextSecondary"),
                FontSize = 12.5
            });
            var capture = new Border
            {
                Height = 62,
                Margin = new Thickness(0, 15, 0, 9),
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
                BorderBrush = ThemeBrush("BorderStrong"),
                Background = ThemeBrush("InputBackground")
            };
            // Shows the stored display text for the chosen hotkey, or a prompt when that text is
            // empty.
            var captureText = new TextBlock
            {
                Text = compact
                    ? (_compactHotkeyDisplay.Length == 0 ? (polish ? "Naciśnij skrót..." : "Press a hotkey...") : _compactHotkeyDisplay)
                    : (_overlayHotkeyDisplay.Length == 0 ? (polish ? "Naciśnij skrót..." : "Press a hotkey...") : _overlayHotkeyDisplay),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 19,
                FontWeight = FontWeights.SemiBold,
                Foreground = ThemeBrush("Accent")
            };
            capture.Child = captureText;
            stack.Children.Add(capture);

            var status = new TextBlock
            {
                Text = polish ? "Backspace/Delete usuwa skrót. Escape anuluje." : "Backspace/Delete clears the hotkey. Escape cancels.",
                Foreground = ThemeBrush("TextMuted"),
                FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap
            };
            stack.Children.Add(status);
            panel.Child = stack;
            Grid.SetRow(panel, 1);
            root.Children.Add(panel);

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            var clear = MakeToolButton(polish ? "Wyczyść" : "Clear");
            var cancel = MakeToolButton(polish ? "Anuluj" : "Cancel");
            var save = MakeToolButton(polish ? "Zapisz" : "Save");
            save.BorderBrush = ThemeBrush("Accent");
            buttons.Children.Add(clear);
            buttons.Children.Add(cancel);
            buttons.Children.Add(save);
            Grid.SetRow(buttons, 2);
            root.Children.Add(buttons);

            // These locals are captured by the lambdas below and mutated by them. Pressing Save
            // without capturing anything re-applies the current hotkey unchanged.
            uint pendingModifiers = compact ? _compactHotkeyModifiers : _overlayHotkeyModifiers;
            uint pendingVirtualKey = compact ? _compactHotkeyVirtualKey : _overlayHotkeyVirtualKey;
            string pendingDisplay = compact ? _compactHotkeyDisplay : _overlayHotkeyDisplay;

            // Clearing only resets the pending values; the registered hotkey is removed only when
            // Save then applies the empty definition.
            clear.Click += (_, _) =>
            {
                pendingModifiers = 0;
                pendingVirtualKey = 0;
                pendingDisplay = string.Empty;
                captureText.Text = polish ? "Brak skrótu" : "Not set";
                status.Text = polish ? "Kliknij Zapisz, aby usunąć obecny skrót." : "Click Save to remove the current hotkey.";
                status.Foreground = ThemeBrush("TextMuted");
            };
            cancel.Click += (_, _) => window.Close();
            save.Click += (_, _) =>
            {
                // On failure the dialog stays open and shows the returned message in the Danger
                // colour, so another combination can be tried.
                if (TryApplyHotkey(compact, pendingDisplay, pendingModifiers, pendingVirtualKey, out var message))
                    window.Close();
                else
                {
                    status.Text = message;
                    status.Foreground = ThemeBrush("Danger");
                }
            };
            // Handled at window level in the preview phase so every key reaches the capture logic
            // before the focused button, and marking it handled keeps keys such as Space from also
            // clicking that button.
            window.PreviewKeyDown += (_, e) =>
            {
                // With ALT held WPF reports Key.System and puts the real key in SystemKey, so ALT
                // + K is read here as K.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (key == Key.Escape)
                {
                    e.Handled = true;
                    window.Close();
                    return;
                }
                // Backspace and Delete act as clear commands, which means they can never be
                // captured as a hotkey themselves.
                if (key == Key.Back || key == Key.Delete)
                {
                    e.Handled = true;
                    pendingModifiers = 0;
                    pendingVirtualKey = 0;
                    pendingDisplay = string.Empty;
                    captureText.Text = polish ? "Brak skrótu" : "Not set";
                    status.Text = polish ? "Kliknij Zapisz, aby usunąć obecny skrót." : "Click Save to remove the current hotkey.";
                    status.Foreground = ThemeBrush("TextMuted");
                    return;
                }
                // A key that IsModifierOnlyKey accepts is swallowed without changing the pending
                // values, so holding CTRL before pressing K records nothing until K arrives.
                if (IsModifierOnlyKey(key))
                {
                    e.Handled = true;
                    return;
                }

                // Modifiers are sampled at the moment the non-modifier key goes down; for CTRL +
                // SHIFT + O this gives Control and Shift, converted to Win32 flags below.
                var modifiers = Keyboard.Modifiers;
                var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
                // Keys with no virtual-key mapping come back as 0 and are ignored, leaving the
                // previous pending hotkey in place.
                if (virtualKey == 0)
                {
                    e.Handled = true;
                    return;
                }
                pendingModifiers = ToWin32HotkeyModifiers(modifiers);
                pendingVirtualKey = virtualKey;
                pendingDisplay = FormatHotkeyDisplay(key, modifiers);
                captureText.Text = pendingDisplay;
                // A hotkey without modifiers is still accepted but flagged with a warning, since
                // it fires globally on a plain key press.
                status.Text = pendingModifiers == 0
                    ? (polish ? "Uwaga: pojedynczy klawisz będzie działał globalnie także podczas pisania." : "Note: a single-key hotkey is global and can trigger while typing.")
                    : (polish ? "Gotowe do zapisania." : "Ready to save.");
                status.Foreground = pendingModifiers == 0 ? ThemeBrush("Warning") : ThemeBrush("Success");
                e.Handled = true;
            };

            window.Content = root;
            // ShowDialog blocks until one of the close paths above runs.
            window.ShowDialog();
        }

        /// <summary>
        /// Unregistering is skipped when the window has no handle yet, but the empty definition is
        /// still saved either way.
        /// </summary>
        private void ClearHotkey(bool compact)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero)
                UnregisterHotKey(handle, compact ? CompactHotkeyId : OverlayHotkeyId);
            SaveHotkeyDefinition(compact, string.Empty, 0, 0);
        }

        /// <summary>
        /// Both ids are released first so a changed combination can be registered again under the
        /// same id. The compact hotkey is registered before the overlay one, and a blank display
        /// text is replaced by a mode name for the error messages.
        /// </summary>
        private void RegisterConfiguredHotkeys(bool showErrors)
        {
            var handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;
            UnregisterHotKey(handle, CompactHotkeyId);
            UnregisterHotKey(handle, OverlayHotkeyId);

            TryRegisterHotKey(handle, showErrors, CompactHotkeyId, _compactHotkeyModifiers, _compactHotkeyVirtualKey, string.IsNullOrWhiteSpace(_compactHotkeyDisplay) ? "Compact Mode" : _compactHotkeyDisplay);
            // When both hotkeys share the same non-zero key and modifiers, only the compact one is
            // registered, so that combination opens Compact Mode. Two unset hotkeys (key 0) do not
            // take this path.
            if (_overlayHotkeyVirtualKey != 0 && _overlayHotkeyVirtualKey == _compactHotkeyVirtualKey && _overlayHotkeyModifiers == _compactHotkeyModifiers)
                return;
            TryRegisterHotKey(handle, showErrors, OverlayHotkeyId, _overlayHotkeyModifiers, _overlayHotkeyVirtualKey, string.IsNullOrWhiteSpace(_overlayHotkeyDisplay) ? "Overlay Mode" : _overlayHotkeyDisplay);
        }

        /// <summary>
        /// Releases both ids; without a window handle there is nothing registered to this window,
        /// so it returns early.
        /// </summary>
        private void UnregisterConfiguredHotkeys()
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            if (handle == IntPtr.Zero) return;
            UnregisterHotKey(handle, CompactHotkeyId);
            UnregisterHotKey(handle, OverlayHotkeyId);
        }

        /// <summary>
        /// Pressing a companion's hotkey while that companion is visible sends the app to the tray;
        /// if the other companion is the visible one, the requested one is opened instead.
        /// </summary>
        private void ToggleCompanionFromHotkey(bool compact)
        {
            if (compact && _compactWindow?.IsVisible == true)
            {
                CloseCompanionToTray();
                return;
            }
            if (!compact && _overlayWindow?.IsVisible == true)
            {
                CloseCompanionToTray();
                return;
            }
            if (compact) OpenCompactMode(); else OpenOverlayMode();
        }

        /// <summary>
        /// Companion windows are closed and the main window is removed from the taskbar and hidden
        /// before the tray icon is ensured, so the tray is the remaining way back. The FPS monitor
        /// state and the tray menu are refreshed last, after the windows have changed.
        /// </summary>
        private void CloseCompanionToTray()
        {
            CloseCompanionWindows();
            ShowInTaskbar = false;
            if (IsVisible) Hide();
            EnsureTrayIcon();
            UpdateFpsMonitorState();
            BuildTrayMenu();
        }
        private void LoadAppSettings()
        {
            // The flag is cleared in finally, so neither an early return nor an exception can
            // leave it set.
            _loadingSettings = true;
            try
            {
                // CreateSubKey opens the key or creates it. The null return exits the whole
                // method, skipping the apply steps after the try block, while finally still runs.
                using var settings = Registry.CurrentUser.CreateSubKey(SettingsRegistryPath);
                if (settings == null) return;
                // The interval is stored in seconds with a default of 1; "0.5" gives a 500 ms
                // timer. The timer is only changed if it already exists.
                double savedInterval = ReadSettingDouble(settings, "MonitoringInterval", 1);
                if (_sensorTimer != null) _sensorTimer.Interval = TimeSpan.FromSeconds(savedInterval);
                // The tag is built with "0.###" in invariant culture, so 0.5 becomes "0.5" and 1
                // becomes "1" to match the combo tags. A value with no matching tag leaves the
                // selection as it was.
                SelectComboTag(PollingIntervalCombo, savedInterval.ToString("0.###", CultureInfo.InvariantCulture));
                ProcessRefreshSlider.Value = ReadSettingDouble(settings, "ProcessRefreshSeconds", 1.5);
                InterfaceScaleSlider.Value = ReadSettingDouble(settings, "InterfaceScale", 100);
                CpuAlertSlider.Value = ReadSettingDouble(settings, "CpuAlert", 85);
                GpuAlertSlider.Value = ReadSettingDouble(settings, "GpuAlert", 85);
                RamAlertSlider.Value = ReadSettingDouble(settings, "RamAlert", 90);
                HardwareAlertsCheck.IsChecked = ReadSettingBool(settings, "HardwareAlerts", true);
                StartMinimizedCheck.IsChecked = ReadSettingBool(settings, "StartMinimized", false);
                MinimizeToTrayCheck.IsChecked = ReadSettingBool(settings, "MinimizeToTray", false);
                CompactAlwaysOnTopCheck.IsChecked = ReadSettingBool(settings, "CompactAlwaysOnTop", false);
                OverlayAlwaysOnTopCheck.IsChecked = ReadSettingBool(settings, "OverlayAlwaysOnTop", true);
                OverlayLockPositionCheck.IsChecked = ReadSettingBool(settings, "OverlayLockPosition", false);
                OverlayClickThroughCheck.IsChecked = ReadSettingBool(settings, "OverlayClickThrough", false);
                MiniGraphsCheck.IsChecked = ReadSettingBool(settings, "MiniGraphs", true);
                ShowFpsCheck.IsChecked = ReadSettingBool(settings, "ShowFps", true);
                ShowCpuMetricCheck.IsChecked = ReadSettingBool(settings, "ShowCpuMetric", true);
                ShowGpuMetricCheck.IsChecked = ReadSettingBool(settings, "ShowGpuMetric", true);
                ShowRamMetricCheck.IsChecked = ReadSettingBool(settings, "ShowRamMetric", true);
                ShowNetworkMetricCheck.IsChecked = ReadSettingBool(settings, "ShowNetworkMetric", true);
                CpuActivityToggle.IsChecked = ReadSettingBool(settings, "ActivityCpuVisible", true);
                GpuActivityToggle.IsChecked = ReadSettingBool(settings, "ActivityGpuVisible", true);
                RamActivityToggle.IsChecked = ReadSettingBool(settings, "ActivityRamVisible", true);
                NetworkActivityToggle.IsChecked = ReadSettingBool(settings, "ActivityNetworkVisible", true);
                // Opacity is kept within 55–100; a stored 30 loads as 55 and a stored 120 as 100.
                OverlayOpacitySlider.Value = Math.Clamp(ReadSettingDouble(settings, "OverlayOpacity", 92), 55, 100);
                // Unknown or missing mode strings fall back to "Normal". "Remember" is a valid
                // startup mode but not a valid last mode.
                _startupDisplayMode = settings.GetValue("StartupDisplayMode")?.ToString() ?? "Normal";
                if (_startupDisplayMode is not ("Normal" or "Compact" or "Overlay" or "Remember")) _startupDisplayMode = "Normal";
                SelectComboTag(StartupDisplayModeCombo, _startupDisplayMode);
                _lastDisplayMode = settings.GetValue("LastDisplayMode")?.ToString() ?? "Normal";
                if (_lastDisplayMode is not ("Normal" or "Compact" or "Overlay")) _lastDisplayMode = "Normal";
                _overlaySize = settings.GetValue("OverlaySize")?.ToString() ?? "Normal";
                if (_overlaySize is not ("Small" or "Normal" or "Big")) _overlaySize = "Normal";
                SelectComboTag(OverlaySizeCombo, _overlaySize);
                // The hotkey definitions are only loaded into fields here;
                // RegisterConfiguredHotkeys is what binds them with Windows.
                _compactHotkeyDisplay = settings.GetValue("CompactHotkeyDisplay")?.ToString() ?? "";
                _compactHotkeyModifiers = ReadSettingUInt(settings, "CompactHotkeyModifiers", 0);
                _compactHotkeyVirtualKey = ReadSettingUInt(settings, "CompactHotkeyVirtualKey", 0);
                _overlayHotkeyDisplay = settings.GetValue("OverlayHotkeyDisplay")?.ToString() ?? "";
                _overlayHotkeyModifiers = ReadSettingUInt(settings, "OverlayHotkeyModifiers", 0);
                _overlayHotkeyVirtualKey = ReadSettingUInt(settings, "OverlayHotkeyVirtualKey", 0);
                // NaN marks a companion window position that has never been saved.
                _compactLeft = ReadSettingDouble(settings, "CompactLeft", double.NaN);
                _compactTop = ReadSettingDouble(settings, "CompactTop", double.NaN);
                _overlayLeft = ReadSettingDouble(settings, "OverlayLeft", double.NaN);
                _overlayTop = ReadSettingDouble(settings, "OverlayTop", double.NaN);
                _closeBehaviour = settings.GetValue("CloseBehaviour")?.ToString() ?? "Exit";
                SelectComboTag(CloseBehaviourCombo, _closeBehaviour);
                SelectComboTag(TemperatureUnitCombo, settings.GetValue("TemperatureUnit")?.ToString() ?? "C");
                SelectComboTag(DataRateUnitCombo, settings.GetValue("DataRateUnit")?.ToString() ?? "Auto");
                string theme = settings.GetValue("Theme")?.ToString() ?? "Blue";
                SelectComboTag(ThemeCombo, theme);
                ApplyThemeTag(theme, false);
                // The range is read as a double and truncated, so a stored "90.7" selects 90
                // seconds.
                int activityRange = (int)ReadSettingDouble(settings, "ActivityRangeSeconds", 60);
                SelectActivityRange(activityRange, false);
                // The Run key is opened read-only, and startup counts as enabled whenever a
                // "BridaTec" value exists there. In that case the registration is written again
                // through UpdateStartupRegistration.
                using var run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
                StartWithWindowsCheck.IsChecked = run?.GetValue("BridaTec") != null;
                if (StartWithWindowsCheck.IsChecked == true) UpdateStartupRegistration(true, false);
            }
            catch { }
            finally { _loadingSettings = false; }
            ApplySettingValues();
            UpdateHotkeyButtonLabels();
            UpdateFpsSupportStatus();
        }

        /// <summary>
        /// The raw value is turned into a string and parsed with invariant culture. A missing value
        /// or one like "1,5" (NumberStyles.Float rejects the comma) returns the fallback.
        /// </summary>
        private static double ReadSettingDouble(RegistryKey key, string name, double fallback)
            => double.TryParse(key.GetValue(name)?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        /// <summary>
        /// bool.TryParse accepts "True" or "false" in any case; "1", "0" or a missing value return
        /// the fallback.
        /// </summary>
        private static bool ReadSettingBool(RegistryKey key, string name, bool fallback)
            => bool.TryParse(key.GetValue(name)?.ToString(), out var value) ? value : fallback;

        /// <summary>
        /// Negative, fractional or missing values return the fallback, so "-1" or "2.5" both give
        /// it.
        /// </summary>
        private static uint ReadSettingUInt(RegistryKey key, string name, uint fallback)
            => uint.TryParse(key.GetValue(name)?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        /// <summary>
        /// Every item must be a ComboBoxItem for the foreach cast to succeed. The first item whose
        /// tag matches without regard to case is selected and the combo display synced. With no
        /// match nothing changes and no sync happens.
        /// </summary>
        private void SelectComboTag(ComboBox combo, string tag)
        {
            foreach (ComboBoxItem item in combo.Items)
            {
                if (string.Equals(item.Tag?.ToString(), tag, StringComparison.OrdinalIgnoreCase))
                {
                    combo.SelectedItem = item;
                    SyncComboDisplay(combo);
                    return;
                }
            }
        }

    }
}
