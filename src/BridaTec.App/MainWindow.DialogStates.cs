/*
 * Nested state classes hold the controls and references behind the app's dialogs: the profile
 * editor, the profile manager, the theme editor and the notification center. Their methods act as
 * event handlers that read these fields. They call back into the owning MainWindow to read,
 * persist and apply profiles and notifications, then rebuild their own UI from the owner's data.
 * Every reference field starts as null! and must be assigned before any handler runs. The profile
 * editor writes straight into a registry key. The manager and notification center redraw their
 * whole list after each change rather than patching single rows.
 */
using System.Globalization;
using System.IO.Pipes;
using System.Media;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Holds the profile editor's controls and the open registry key that Save writes into. The key
    /// must stay open until the dialog closes, and saved stays false unless Save has run.
    /// </summary>
    private sealed class ProfileEditorState
    {
        public Window window = null!;
        public StackPanel panel = null!;
        public MainWindow owner = null!;
        public RegistryKey key = null!;
        public TextBox descriptionBox = null!;
        public Slider monitorSlider = null!;
        public Slider refreshSlider = null!;
        public Slider cpuSlider = null!;
        public Slider gpuSlider = null!;
        public Slider ramSlider = null!;
        public CheckBox alertsCheck = null!;
        public bool saved;
        internal void Close_Click(object sender, RoutedEventArgs e) => window.Close();
        /// <summary>
        /// Appends a label and then its text box to the end of panel, so the order of calls sets
        /// the order of fields on screen. Both controls take colors from the owner's theme brushes
        /// when they are created, so a later theme change does not restyle them.
        /// </summary>
        internal TextBox AddTextField(string title, string value) { panel.Children.Add(new TextBlock { Text = title, Foreground = owner.ThemeBrush("TextPrimary"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 5) }); var box = new TextBox { Text = value, Height = 36, Padding = new Thickness(10, 7, 10, 7), Foreground = owner.ThemeBrush("TextPrimary"), Background = owner.ThemeBrush("InputBackground"), BorderBrush = owner.ThemeBrush("BorderStrong"), BorderThickness = new Thickness(1) }; panel.Children.Add(box); return box; }
        /// <summary>
        /// Builds a two-column header row, with the title on the left and the live value on the
        /// right, followed by the slider. The starting value is clamped into range, so 150 with max
        /// 100 shows as 100. Ticks are 0.25 when min is below 2 and 1 otherwise, and snapping keeps
        /// values on those steps. For example, min 0.5 allows 0.75, while min 5 allows only whole
        /// numbers. The label uses the 0.## format with the suffix appended directly, so 1.5 reads
        /// "1.5" followed by the suffix, and 2 reads "2".
        /// </summary>
        internal Slider AddSlider(string title, double min, double max, double value, string suffix) { var row = new Grid { Margin = new Thickness(0, 14, 0, 4) }; row.ColumnDefinitions.Add(new ColumnDefinition()); row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); var label = new TextBlock { Text = title, Foreground = owner.ThemeBrush("TextPrimary"), FontWeight = FontWeights.SemiBold }; var val = new TextBlock { Foreground = owner.ThemeBrush("Accent") }; Grid.SetColumn(val, 1); row.Children.Add(label); row.Children.Add(val); panel.Children.Add(row); var slider = new Slider { Minimum = min, Maximum = max, Value = Math.Clamp(value, min, max), TickFrequency = min < 2 ? .25 : 1, IsSnapToTickEnabled = true, Height = 28 }; val.Text = $"{slider.Value:0.##}{suffix}"; slider.ValueChanged += (_, e) => val.Text = $"{e.NewValue:0.##}{suffix}"; panel.Children.Add(slider); return slider; }
        internal void Cancel_Click(object sender, RoutedEventArgs e) => window.Close();
        /// <summary>
        /// Numbers are stored as invariant-culture strings, so 0.75 is written as "0.75" even under
        /// a comma-decimal culture, and the checkbox is stored as "True" or "False". Setting
        /// DialogResult closes the window, which WPF only allows when it was opened with
        /// ShowDialog. The saved flag is set first so it is already true when the close happens.
        /// </summary>
        internal void Save() { key.SetValue("Description", descriptionBox.Text.Trim()); key.SetValue("MonitoringInterval", monitorSlider.Value.ToString(CultureInfo.InvariantCulture)); key.SetValue("ProcessRefreshSeconds", refreshSlider.Value.ToString(CultureInfo.InvariantCulture)); key.SetValue("CpuAlert", cpuSlider.Value.ToString(CultureInfo.InvariantCulture)); key.SetValue("GpuAlert", gpuSlider.Value.ToString(CultureInfo.InvariantCulture)); key.SetValue("RamAlert", ramSlider.Value.ToString(CultureInfo.InvariantCulture)); key.SetValue("HardwareAlerts", (alertsCheck.IsChecked == true).ToString()); saved = true; window.DialogResult = true; }
        internal void Save_Click(object sender, RoutedEventArgs e) => Save();
        /// <summary>
        /// Enter saves only without Shift held. Shift+Enter is neither handled nor treated as
        /// Escape, so nothing happens. Escape closes without calling Save, which leaves saved
        /// false.
        /// </summary>
        internal void Window_KeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Enter && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) { e.Handled = true; Save(); return; } if (e.Key == Key.Escape) { e.Handled = true; window.Close(); } }
    }

    /// <summary>
    /// Named-handler form of the value label that AddSlider wires with a lambda, using the same
    /// 0.## format with the suffix appended.
    /// </summary>
    private sealed class SliderLabelState
    {
        public TextBlock valueText = null!;
        public string suffix = "";
        internal void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) => valueText.Text = $"{e.NewValue:0.##}{suffix}";
    }

    private sealed class ProfileManagerState
    {
        public Window window = null!;
        public ListBox list = null!;
        public Button apply = null!;
        public Button edit = null!;
        public Button duplicate = null!;
        public Button rename = null!;
        public Button delete = null!;
        public MainWindow owner = null!;
        internal void Close_Click(object sender, RoutedEventArgs e) => window.Close();
        /// <summary>
        /// Returns null when nothing is selected or the selected item has no Tag. Reload stores
        /// each profile's name in the item Tag, which is what this reads.
        /// </summary>
        internal string? SelectedProfile() => (list.SelectedItem as ListBoxItem)?.Tag?.ToString();
        /// <summary>
        /// Built-in profiles can be applied and duplicated but never edited, renamed or deleted.
        /// With no selection, every button is disabled.
        /// </summary>
        internal void UpdateButtons() { var name = SelectedProfile(); var selected = name is not null; var builtin = selected && IsBuiltInProfile(name!); apply.IsEnabled = selected; edit.IsEnabled = selected && !builtin; duplicate.IsEnabled = selected; rename.IsEnabled = selected && !builtin; delete.IsEnabled = selected && !builtin; }
        /// <summary>
        /// The selection to restore is chosen before the list is cleared: the explicit preference
        /// first, then the current selection, then the active profile. Every card is rebuilt from
        /// the owner's profile list, and the ACTIVE badge goes on the case-insensitive match of
        /// _activeProfile. The first item whose tag matches case-insensitively is reselected. If
        /// none matches, nothing is selected and UpdateButtons disables the actions.
        /// </summary>
        internal void Reload(string? preferSelection = null) { var selected = preferSelection ?? SelectedProfile() ?? owner._activeProfile; list.Items.Clear(); foreach (var p in owner.GetProfiles()) { var card = new Border { Background = owner.ThemeBrush("PanelAltBackground"), BorderBrush = owner.ThemeBrush("PanelBorder"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(9), Padding = new Thickness(15, 12, 15, 12), Tag = p }; var row = new Grid(); row.ColumnDefinitions.Add(new ColumnDefinition()); row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto }); var info = new StackPanel(); info.Children.Add(new TextBlock { Text = p, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = owner.ThemeBrush("TextPrimary") }); info.Children.Add(new TextBlock { Text = owner.GetProfileDescription(p), FontSize = 11, Foreground = owner.ThemeBrush("TextSecondary"), Margin = new Thickness(0, 3, 0, 0) }); info.Children.Add(new TextBlock { Text = owner.GetProfileSummary(p), FontSize = 10, Foreground = owner.ThemeBrush("TextMuted"), Margin = new Thickness(0, 5, 0, 0) }); row.Children.Add(info); if (string.Equals(p, owner._activeProfile, StringComparison.OrdinalIgnoreCase)) { var badge = new Border { Background = owner.ThemeBrush("SelectedBackground"), CornerRadius = new CornerRadius(10), Padding = new Thickness(9, 3, 9, 3), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = owner._language == "pl-PL" ? "AKTYWNY" : "ACTIVE", FontSize = 10, FontWeight = FontWeights.SemiBold, Foreground = owner.ThemeBrush("Accent") } }; Grid.SetColumn(badge, 1); row.Children.Add(badge); } card.Child = row; list.Items.Add(new ListBoxItem { Content = card, Tag = p }); } foreach (ListBoxItem item in list.Items) if (string.Equals(item.Tag?.ToString(), selected, StringComparison.OrdinalIgnoreCase)) { list.SelectedItem = item; item.BringIntoView(); break; } UpdateButtons(); }
        internal void List_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateButtons();
        /// <summary>
        /// Double-click does the same as Apply. The list is reloaded with the applied name so the
        /// ACTIVE badge moves to it and it stays selected.
        /// </summary>
        internal void List_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) { var p = SelectedProfile(); if (p is null) return; owner.ApplyProfile(p); Reload(p); }
        internal void Apply_Click(object sender, RoutedEventArgs e) { var p = SelectedProfile(); if (p is null) return; owner.ApplyProfile(p); Reload(p); }
        /// <summary>
        /// The profile is written by SaveProfile and given a default description before the editor
        /// opens, so the editor edits an existing entry. If the editor returns false, the new
        /// subkey is deleted again and any registry error is ignored. Reload(null) then falls back
        /// to whatever was selected before. A blank name from the prompt aborts silently, while a
        /// name that fails validation shows a message.
        /// </summary>
        internal void Create_Click(object sender, RoutedEventArgs e) { var name = owner.PromptForText(owner._language == "pl-PL" ? "Utwórz profil" : "Create profile", owner._language == "pl-PL" ? "Nazwa profilu" : "Profile name", ""); if (string.IsNullOrWhiteSpace(name)) return; var safe = owner.ValidateProfileName(name); if (safe is null) { owner.ShowSysMessage(owner._language == "pl-PL" ? "Nieprawidłowa nazwa" : "Invalid profile name", owner._language == "pl-PL" ? "Wybierz unikalną nazwę (maks. 64 znaki, bez / ani \\)." : "Choose a unique name (maximum 64 characters, without / or \\).", "OK"); return; } owner.SaveProfile(safe); owner.SetProfileDescription(safe, owner._language == "pl-PL" ? "Niestandardowa konfiguracja BridaTec." : "Custom BridaTec configuration."); if (!owner.ShowProfileEditor(safe)) { try { using var ps = Registry.CurrentUser.CreateSubKey(ProfilesRegistryPath); ps?.DeleteSubKeyTree(safe, false); } catch { } Reload(null); return; } owner.ApplyProfile(safe); Reload(safe); }
        /// <summary>
        /// After a successful edit, the profile is reapplied only if it is the active one, so its
        /// new values take effect. Inactive profiles are just saved.
        /// </summary>
        internal void Edit_Click(object sender, RoutedEventArgs e) { var p = SelectedProfile(); if (p is null || IsBuiltInProfile(p)) return; if (owner.ShowProfileEditor(p) && string.Equals(p, owner._activeProfile, StringComparison.OrdinalIgnoreCase)) owner.ApplyProfile(p); Reload(p); }
        /// <summary>
        /// The prompt suggests the source name plus " Copy" (" Kopia" in Polish). A name rejected
        /// by validation and a failed data copy show the same message. The description is copied
        /// separately, after the data copy succeeds.
        /// </summary>
        internal void Duplicate_Click(object sender, RoutedEventArgs e) { var source = SelectedProfile(); if (source is null) return; var name = owner.PromptForText(owner._language == "pl-PL" ? "Duplikuj profil" : "Duplicate profile", owner._language == "pl-PL" ? "Nazwa nowego profilu" : "New profile name", source + (owner._language == "pl-PL" ? " Kopia" : " Copy")); if (string.IsNullOrWhiteSpace(name)) return; var target = owner.ValidateProfileName(name); if (target is null || !owner.CopyProfileData(source, target)) { owner.ShowSysMessage(owner._language == "pl-PL" ? "Nie można zduplikować profilu" : "Unable to duplicate profile", owner._language == "pl-PL" ? "Wybierz inną, unikalną nazwę profilu." : "Choose a different, unique profile name.", "OK"); return; } owner.SetProfileDescription(target, owner.GetProfileDescription(source)); owner.AddNotification(owner._language == "pl-PL" ? "Profil zduplikowany" : "Profile duplicated", owner._language == "pl-PL" ? $"Utworzono profil {target}." : $"Created profile {target}.", "Info", false); Reload(target); }
        /// <summary>
        /// The source name is passed to validation as a second argument. A target equal to the
        /// source ignoring case ends the rename, so changing only letter case, such as "Work" to
        /// "work", does nothing. A null validation result returns with no message, unlike Create
        /// and Duplicate.
        /// </summary>
        internal void Rename_Click(object sender, RoutedEventArgs e) { var source = SelectedProfile(); if (source is null || IsBuiltInProfile(source)) return; var name = owner.PromptForText(owner._language == "pl-PL" ? "Zmień nazwę profilu" : "Rename profile", owner._language == "pl-PL" ? "Nowa nazwa profilu" : "New profile name", source); if (string.IsNullOrWhiteSpace(name)) return; var target = owner.ValidateProfileName(name, source); if (target is null) return; if (string.Equals(target, source, StringComparison.OrdinalIgnoreCase)) return; if (!owner.RenameProfileData(source, target)) { owner.ShowSysMessage(owner._language == "pl-PL" ? "Nie można zmienić nazwy" : "Unable to rename profile", owner._language == "pl-PL" ? "Wybierz inną, unikalną nazwę profilu." : "Choose a different, unique profile name.", "OK"); return; } owner.AddNotification(owner._language == "pl-PL" ? "Zmieniono nazwę profilu" : "Profile renamed", owner._language == "pl-PL" ? $"{source} → {target}" : $"{source} → {target}", "Info", false); Reload(target); }
        /// <summary>
        /// The profile is deleted only after confirmation. Reload(null) captures the old selection,
        /// which is the deleted name. If that name is no longer listed, the list ends with no
        /// selection and the buttons are disabled.
        /// </summary>
        internal void Delete_Click(object sender, RoutedEventArgs e) { var p = SelectedProfile(); if (p is null || IsBuiltInProfile(p)) return; var title = owner._language == "pl-PL" ? "Usuń profil" : "Delete profile"; var body = owner._language == "pl-PL" ? $"Czy na pewno chcesz usunąć profil „{p}”? Tej operacji nie można cofnąć." : $"Delete profile '{p}'? This cannot be undone."; if (!owner.ShowSysConfirm(title, body, owner._language == "pl-PL" ? "Usuń" : "Delete", owner._language == "pl-PL" ? "Anuluj" : "Cancel")) return; owner.DeleteProfile(p); Reload(null); }
    }

    private sealed partial class ThemeEditorState
    {
        public Window window = null!;
        /// <summary>
        /// Every Get/Set pair below reads or writes this palette object directly, so edits
        /// accumulate on working rather than on the owner's theme.
        /// </summary>
        public ThemePalette working = null!;
        public MainWindow owner = null!;
        public TextBox nameBox = null!;
        public bool polish;
        public string previousTag = null!;
        public bool saved;
        public ThemePalette previousPalette = null!;
        internal void Close_Click(object sender, RoutedEventArgs e) => window.Close();
        /// <summary>
        /// One accessor pair per palette color, each passing the string value through unchanged
        /// with no format check.
        /// </summary>
        internal string GetAccent() => working.Accent;
        internal void SetAccent(string v) => working.Accent = v;
        internal string GetAccentSecondary() => working.AccentSecondary;
        internal void SetAccentSecondary(string v) => working.AccentSecondary = v;
        internal string GetAccentBright() => working.AccentBright;
        internal void SetAccentBright(string v) => working.AccentBright = v;
        internal string GetAccentDark() => working.AccentDark;
        internal void SetAccentDark(string v) => working.AccentDark = v;
        internal string GetWindowBackground() => working.WindowBackground;
        internal void SetWindowBackground(string v) => working.WindowBackground = v;
        internal string GetSidebarBackground() => working.SidebarBackground;
        internal void SetSidebarBackground(string v) => working.SidebarBackground = v;
        internal string GetPanelBackground() => working.PanelBackground;
        internal void SetPanelBackground(string v) => working.PanelBackground = v;
        internal string GetPanelAltBackground() => working.PanelAltBackground;
        internal void SetPanelAltBackground(string v) => working.PanelAltBackground = v;
        internal string GetPopupBackground() => working.PopupBackground;
        internal void SetPopupBackground(string v) => working.PopupBackground = v;
        internal string GetInputBackground() => working.InputBackground;
        internal void SetInputBackground(string v) => working.InputBackground = v;
        internal string GetPanelBorder() => working.PanelBorder;
        internal void SetPanelBorder(string v) => working.PanelBorder = v;
        internal string GetBorderStrong() => working.BorderStrong;
        internal void SetBorderStrong(string v) => working.BorderStrong = v;
        internal string GetHoverBackground() => working.HoverBackground;
        internal void SetHoverBackground(string v) => working.HoverBackground = v;
        internal string GetPressedBackground() => working.PressedBackground;
        internal void SetPressedBackground(string v) => working.PressedBackground = v;
        internal string GetSelectedBackground() => working.SelectedBackground;
        internal void SetSelectedBackground(string v) => working.SelectedBackground = v;
        internal string GetTextPrimary() => working.TextPrimary;
        internal void SetTextPrimary(string v) => working.TextPrimary = v;
        internal string GetTextSecondary() => working.TextSecondary;
        internal void SetTextSecondary(string v) => working.TextSecondary = v;
        internal string GetTextMuted() => working.TextMuted;
        internal void SetTextMuted(string v) => working.TextMuted = v;
        internal string GetScrollTrack() => working.ScrollTrack;
        internal void SetScrollTrack(string v) => working.ScrollTrack = v;
        internal string GetWarning() => working.Warning;
        internal void SetWarning(string v) => working.Warning = v;
        internal string GetDanger() => working.Danger;
        internal void SetDanger(string v) => working.Danger = v;
        internal string GetSuccess() => working.Success;
        internal void SetSuccess(string v) => working.Success = v;
        internal string GetChartCpu() => working.ChartCpu;
        internal void SetChartCpu(string v) => working.ChartCpu = v;
        internal string GetChartGpu() => working.ChartGpu;
        internal void SetChartGpu(string v) => working.ChartGpu = v;
        internal string GetChartRam() => working.ChartRam;
        internal void SetChartRam(string v) => working.ChartRam = v;
        internal string GetChartNetwork() => working.ChartNetwork;
        internal void SetChartNetwork(string v) => working.ChartNetwork = v;
        internal string GetChartStorage() => working.ChartStorage;
        internal void SetChartStorage(string v) => working.ChartStorage = v;
        /// <summary>
        /// Closes without setting saved, the same as Close_Click.
        /// </summary>
        internal void Cancel_Click(object sender, RoutedEventArgs e) => window.Close();
    }

    /// <summary>
    /// Dismiss follows the same order as the close button built in Render: remove, persist, refresh
    /// the owner's indicator, then redraw the center's list.
    /// </summary>
    private sealed class NotificationEntryState
    {
        public AppNotification notification = null!;
        public NotificationCenterState center = null!;
        internal void Dismiss_Click(object sender, RoutedEventArgs e) { center.owner._notifications.Remove(notification); center.owner.SaveNotifications(); center.owner.UpdateNotificationIndicator(); center.Render(); }
    }
    private sealed partial class NotificationCenterState
    {
        public MainWindow owner = null!;
        public StackPanel stack = null!;
        public Button clear = null!;
        public bool polish;
        /// <summary>
        /// Rebuilds the whole list from the owner's notifications on every call. Clear, dismiss and
        /// clear-all all end by calling it.
        /// </summary>
        internal void Render()
        {
            stack.Children.Clear();
            // With no notifications, a placeholder card is shown and the clear-all button is
            // disabled. The early return skips the button's re-enable further down.
            if (owner._notifications.Count == 0)
            {
                var empty = new Border { Background = owner.ThemeBrush("PanelAltBackground"), BorderBrush = owner.ThemeBrush("PanelBorder"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(9), Padding = new Thickness(22), Margin = new Thickness(0, 4, 0, 0) };
                var content = new StackPanel { HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                content.Children.Add(new TextBlock { Text = "✓", FontSize = 28, Foreground = owner.ThemeBrush("Accent"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                content.Children.Add(new TextBlock { Text = polish ? "Wszystko przeczytane" : "You're all caught up", FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = owner.ThemeBrush("TextPrimary"), Margin = new Thickness(0, 8, 0, 2), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                content.Children.Add(new TextBlock { Text = polish ? "Nowe alerty BridaTec pojawią się tutaj." : "New BridaTec alerts will appear here.", FontSize = 12, Foreground = owner.ThemeBrush("TextSecondary"), HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
                empty.Child = content;
                stack.Children.Add(empty);
                clear.IsEnabled = false;
                return;
            }
            clear.IsEnabled = true;
            // Iterates a copy, because the close handlers created here remove items from the
            // owner's collection.
            foreach (var notification in owner._notifications.ToList())
            {
                var toast = new Border { Background = owner.ThemeBrush("PanelAltBackground"), BorderBrush = owner.ThemeBrush("PanelBorder"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(9), Padding = new Thickness(15), Margin = new Thickness(0, 0, 0, 10) };
                var grid = new Grid();
                // The three columns are a 5-pixel color stripe, the flexible text area, and a
                // 32-pixel column for the 28-pixel close button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
                // Only the exact, case-sensitive Kind "Warning" gets the warning color. Every
                // other kind uses the accent stripe.
                grid.Children.Add(new Border { Background = notification.Kind == "Warning" ? owner.ThemeBrush("Warning") : owner.ThemeBrush("Accent"), CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 1, 0, 1) });
                var text = new StackPanel { Margin = new Thickness(14, 0, 6, 0) };
                Grid.SetColumn(text, 1);
                text.Children.Add(new TextBlock { Text = notification.Title, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = owner.ThemeBrush("TextPrimary") });
                text.Children.Add(new TextBlock { Text = notification.Message, TextWrapping = TextWrapping.Wrap, Foreground = owner.ThemeBrush("TextSecondary"), Margin = new Thickness(0, 5, 0, 6) });
                // The date shows the day, the month abbreviated in the chosen culture, the year
                // and a 24-hour time, with two spaces before the time.
                var culture = polish ? CultureInfo.GetCultureInfo("pl-PL") : CultureInfo.GetCultureInfo("en-GB");
                text.Children.Add(new TextBlock { Text = notification.Time.ToString("dd MMM yyyy  HH:mm", culture), FontSize = 11, Foreground = owner.ThemeBrush("TextMuted") });
                grid.Children.Add(text);
                var close = new Button { Content = "×", Width = 28, Height = 28, FontSize = 18, Padding = new Thickness(0), Foreground = owner.ThemeBrush("TextSecondary"), Background = System.Windows.Media.Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = System.Windows.Input.Cursors.Hand, VerticalAlignment = VerticalAlignment.Top, ToolTip = polish ? "Usuń powiadomienie" : "Dismiss notification" };
                // Each close handler captures its own notification, removes it, saves and redraws.
                // The redraw replaces this button along with the rest of the list.
                close.Click += (_, _) => { owner._notifications.Remove(notification); owner.SaveNotifications(); owner.UpdateNotificationIndicator(); Render(); };
                Grid.SetColumn(close, 2);
                grid.Children.Add(close);
                toast.Child = grid;
                stack.Children.Add(toast);
            }
        }
        /// <summary>
        /// Empties all notifications, persists the empty state, updates the indicator, and
        /// re-renders, which shows the placeholder and disables this button.
        /// </summary>
        internal void ClearAll_Click(object sender, RoutedEventArgs e) { owner._notifications.Clear(); owner.SaveNotifications(); owner.UpdateNotificationIndicator(); Render(); }
        /// <summary>
        /// Clearing the owner's reference on close means it no longer holds a link into this dialog
        /// once the window is gone.
        /// </summary>
        internal void Window_Closed(object sender, EventArgs e) => owner._refreshNotificationsView = null;
    }
}
