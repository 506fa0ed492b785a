/*
 * Builds three modal WPF dialogs in code for the main window: a profile manager, a live
 * custom-theme editor and an RGB/hex colour picker. The profile dialog only lays out its controls,
 * then routes every list and button event to a ProfileManagerState object that holds references to
 * the window, list and buttons. The theme editor edits a cloned palette and previews each change.
 * It puts the earlier tag and palette back on any close that is not a successful save. Each editor
 * row's Edit button opens the colour picker, which blocks until closed and returns a normalised
 * hex string or null.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Shows the profile manager modally, so the caller resumes only after the dialog closes. The
    /// text is Polish only when _language is exactly "pl-PL", and English for any other value.
    /// </summary>
    void ShowProfilesWindow()
    {
        // Runs before the list is built, so it has already finished when Reload fills the list
        // further down.
        EnsureBuiltInProfiles();

        var window = CreateToolWindow(_language == "pl-PL" ? "Profile" : "Profiles", 760, 620);

        // Four rows, top to bottom: header, section label, the profile list (the star row that
        // takes the remaining height) and the action bar.
        var root = new Grid { Margin = new Thickness(22) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new Grid { Margin = new Thickness(0, 0, 0, 16) };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleStack = new StackPanel();
        titleStack.Children.Add(new TextBlock
        {
            Text = _language == "pl-PL" ? "Profile" : "Profiles",
            FontSize = 24, FontWeight = FontWeights.SemiBold, Foreground = ThemeBrush("TextPrimary")
        });
        titleStack.Children.Add(new TextBlock
        {
            Text = _language == "pl-PL"
                ? "Przełączaj zapisane konfiguracje monitorowania bez zmieniania ustawień aplikacji."
                : "Switch monitoring configurations without changing global app behaviour.",
            FontSize = 12, Foreground = ThemeBrush("TextSecondary"),
            Margin = new Thickness(0, 4, 0, 0)
        });
        header.Children.Add(titleStack);

        var close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();
        Grid.SetColumn(close, 1);
        header.Children.Add(close);
        root.Children.Add(header);

        var listLabel = new TextBlock
        {
            Text = _language == "pl-PL" ? "DOSTĘPNE PROFILE" : "AVAILABLE PROFILES",
            FontSize = 11, FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("Accent"), Margin = new Thickness(0, 0, 0, 9)
        };
        Grid.SetRow(listLabel, 1);
        root.Children.Add(listLabel);

        var list = new ListBox
        {
            Background = Brushes.Transparent, BorderThickness = new Thickness(0),
            Foreground = ThemeBrush("TextPrimary"), Padding = new Thickness(0)
        };
        Grid.SetRow(list, 2);
        root.Children.Add(list);

        // The container style removes the default padding and background and stretches each item's
        // content to the list width. It also leaves a 9-unit gap below every profile entry.
        var itemStyle = new Style(typeof(ListBoxItem));
        itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        itemStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 9)));
        itemStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        itemStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        list.ItemContainerStyle = itemStyle;

        var actions = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        actions.ColumnDefinitions.Add(new ColumnDefinition());
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The management buttons share the left star column and Apply sits alone in the auto-width
        // right column, so Apply stays pinned to the right edge.
        var managementButtons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        var create = MakeToolButton(_language == "pl-PL" ? "Utwórz" : "Create");
        var edit = MakeToolButton(_language == "pl-PL" ? "Edytuj" : "Edit");
        var duplicate = MakeToolButton(_language == "pl-PL" ? "Duplikuj" : "Duplicate");
        var rename = MakeToolButton(_language == "pl-PL" ? "Zmień nazwę" : "Rename");
        var delete = MakeToolButton(_language == "pl-PL" ? "Usuń" : "Delete");
        managementButtons.Children.Add(create);
        managementButtons.Children.Add(edit);
        managementButtons.Children.Add(duplicate);
        managementButtons.Children.Add(rename);
        managementButtons.Children.Add(delete);
        actions.Children.Add(managementButtons);

        var apply = MakeToolButton(_language == "pl-PL" ? "Zastosuj profil" : "Apply profile");
        Grid.SetColumn(apply, 1);
        actions.Children.Add(apply);

        Grid.SetRow(actions, 3);
        root.Children.Add(actions);

        // One state object receives every event. It is given the window, the list, this window as
        // owner, and every button except Create, which it only handles clicks from.
        var state = new ProfileManagerState { window = window, list = list, apply = apply, edit = edit, duplicate = duplicate, rename = rename, delete = delete, owner = this };
        list.SelectionChanged += state.List_SelectionChanged;
        list.MouseDoubleClick += state.List_MouseDoubleClick;
        apply.Click += state.Apply_Click;
        create.Click += state.Create_Click;
        edit.Click += state.Edit_Click;
        duplicate.Click += state.Duplicate_Click;
        rename.Click += state.Rename_Click;
        delete.Click += state.Delete_Click;

        // Reload fills the list before ShowDialog, which blocks until the window closes.
        state.Reload();
        window.Content = root;
        window.ShowDialog();
    }

    void ShowCustomThemeEditor()
    {
        // Snapshots the tag and a clone of the palette so that Cancel, or any close without a
        // successful save, can restore them. working is a separate clone that every colour row
        // writes into.
        var previousTag = _currentThemeTag;
        var previousPalette = _currentThemePalette.Clone();
        var working = _currentThemePalette.Clone();
        // Set to true only after SaveCustomTheme succeeds. The Closed handler reads it to decide
        // whether to revert.
        bool saved = false;
        bool polish = _language == "pl-PL";

        var window = CreateToolWindow(polish ? "Własny motyw" : "Custom theme", 760, 820);
        window.MinWidth = 700;
        window.MinHeight = 660;

        var root = new Grid { Margin = new Thickness(22) };
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var titles = new StackPanel();
        titles.Children.Add(new TextBlock
        {
            Text = polish ? "Własny motyw BridaTec" : "Custom BridaTec theme",
            FontSize = 24,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("TextPrimary")
        });
        titles.Children.Add(new TextBlock
        {
            Text = polish ? "Zmień paletę na żywo, nadaj jej nazwę i zapisz ją na stałe." : "Edit the palette live, give it a name, and save it permanently.",
            FontSize = 12,
            Foreground = ThemeBrush("TextSecondary"),
            Margin = new Thickness(0, 4, 0, 0)
        });
        header.Children.Add(titles);
        var close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();
        Grid.SetColumn(close, 1);
        header.Children.Add(close);
        root.Children.Add(header);

        var nameRow = new Grid { Margin = new Thickness(0, 18, 0, 14) };
        nameRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
        nameRow.ColumnDefinitions.Add(new ColumnDefinition());
        nameRow.Children.Add(new TextBlock
        {
            Text = polish ? "NAZWA MOTYWU" : "THEME NAME",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("Accent"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        });
        // Prefills the name from a custom tag, checking the prefix case-insensitively and dropping
        // its 7 characters: "Custom:Ocean" becomes "Ocean". Any other tag starts the box at "My
        // Theme".
        TextBox nameBox = new()
        {
            Text = previousTag.StartsWith("Custom:", StringComparison.OrdinalIgnoreCase) ? previousTag.Substring(7) : "My Theme",
            Height = 36,
            Padding = new Thickness(10, 7, 10, 7),
            Foreground = ThemeBrush("TextPrimary"),
            Background = ThemeBrush("InputBackground"),
            BorderBrush = ThemeBrush("BorderStrong"),
            BorderThickness = new Thickness(1)
        };
        Grid.SetColumn(nameBox, 1);
        nameRow.Children.Add(nameBox);
        Grid.SetRow(nameRow, 1);
        root.Children.Add(nameRow);

        var list = new StackPanel();
        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = list
        };
        Grid.SetRow(scroll, 2);
        root.Children.Add(scroll);

        // Each tuple is (label, getter, setter) over the working palette. All lambdas capture the
        // same working clone, so every row edits one shared object. Supporting another palette
        // colour needs only one more tuple here.
        foreach (var field in new[]
        {
            (polish ? "Akcent" : "Accent", (Func<string>)(() => working.Accent), (Action<string>)(v => working.Accent = v)),
            (polish ? "Akcent dodatkowy" : "Secondary accent", (Func<string>)(() => working.AccentSecondary), (Action<string>)(v => working.AccentSecondary = v)),
            (polish ? "Akcent jasny" : "Accent highlight", (Func<string>)(() => working.AccentBright), (Action<string>)(v => working.AccentBright = v)),
            (polish ? "Akcent ciemny" : "Dark accent", (Func<string>)(() => working.AccentDark), (Action<string>)(v => working.AccentDark = v)),
            (polish ? "Tło główne" : "Main background", (Func<string>)(() => working.WindowBackground), (Action<string>)(v => working.WindowBackground = v)),
            (polish ? "Tło paska bocznego" : "Sidebar background", (Func<string>)(() => working.SidebarBackground), (Action<string>)(v => working.SidebarBackground = v)),
            (polish ? "Karty / panele" : "Cards / panels", (Func<string>)(() => working.PanelBackground), (Action<string>)(v => working.PanelBackground = v)),
            (polish ? "Karty drugorzędne" : "Secondary cards", (Func<string>)(() => working.PanelAltBackground), (Action<string>)(v => working.PanelAltBackground = v)),
            (polish ? "Okna wyskakujące" : "Popup background", (Func<string>)(() => working.PopupBackground), (Action<string>)(v => working.PopupBackground = v)),
            (polish ? "Pola wejściowe" : "Input background", (Func<string>)(() => working.InputBackground), (Action<string>)(v => working.InputBackground = v)),
            (polish ? "Obramowanie" : "Border", (Func<string>)(() => working.PanelBorder), (Action<string>)(v => working.PanelBorder = v)),
            (polish ? "Mocne obramowanie" : "Strong border", (Func<string>)(() => working.BorderStrong), (Action<string>)(v => working.BorderStrong = v)),
            (polish ? "Najechanie" : "Hover", (Func<string>)(() => working.HoverBackground), (Action<string>)(v => working.HoverBackground = v)),
            (polish ? "Wciśnięcie" : "Pressed", (Func<string>)(() => working.PressedBackground), (Action<string>)(v => working.PressedBackground = v)),
            (polish ? "Zaznaczenie" : "Selected", (Func<string>)(() => working.SelectedBackground), (Action<string>)(v => working.SelectedBackground = v)),
            (polish ? "Tekst główny" : "Primary text", (Func<string>)(() => working.TextPrimary), (Action<string>)(v => working.TextPrimary = v)),
            (polish ? "Tekst dodatkowy" : "Secondary text", (Func<string>)(() => working.TextSecondary), (Action<string>)(v => working.TextSecondary = v)),
            (polish ? "Tekst wyciszony" : "Muted text", (Func<string>)(() => working.TextMuted), (Action<string>)(v => working.TextMuted = v)),
            (polish ? "Pasek przewijania" : "Scrollbar track", (Func<string>)(() => working.ScrollTrack), (Action<string>)(v => working.ScrollTrack = v)),
            (polish ? "Ostrzeżenie" : "Warning", (Func<string>)(() => working.Warning), (Action<string>)(v => working.Warning = v)),
            (polish ? "Błąd / krytyczny" : "Danger", (Func<string>)(() => working.Danger), (Action<string>)(v => working.Danger = v)),
            (polish ? "Sukces" : "Success", (Func<string>)(() => working.Success), (Action<string>)(v => working.Success = v)),
            (polish ? "Wykres CPU" : "CPU graph", (Func<string>)(() => working.ChartCpu), (Action<string>)(v => working.ChartCpu = v)),
            (polish ? "Wykres GPU" : "GPU graph", (Func<string>)(() => working.ChartGpu), (Action<string>)(v => working.ChartGpu = v)),
            (polish ? "Wykres RAM" : "RAM graph", (Func<string>)(() => working.ChartRam), (Action<string>)(v => working.ChartRam = v)),
            (polish ? "Wykres sieci" : "Network graph", (Func<string>)(() => working.ChartNetwork), (Action<string>)(v => working.ChartNetwork = v)),
            (polish ? "Wykres dysku" : "Storage graph", (Func<string>)(() => working.ChartStorage), (Action<string>)(v => working.ChartStorage = v))
        })
        {
            // Row columns: 190-unit label, 110-unit hex box, 42-unit swatch, auto-width Edit
            // button, then a star filler.
            var rowGrid = new Grid { Margin = new Thickness(0, 0, 8, 9) };
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(190) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42) });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition());

            rowGrid.Children.Add(new TextBlock { Text = field.Item1, Foreground = ThemeBrush("TextSecondary"), VerticalAlignment = System.Windows.VerticalAlignment.Center, FontSize = 12 });

            TextBox box = new()
            {
                Text = field.Item2(),
                Height = 34,
                Padding = new Thickness(9, 6, 9, 6),
                Foreground = ThemeBrush("TextPrimary"),
                Background = ThemeBrush("InputBackground"),
                BorderBrush = ThemeBrush("BorderStrong"),
                BorderThickness = new Thickness(1)
            };
            Grid.SetColumn(box, 1);
            rowGrid.Children.Add(box);

            var swatch = new Border
            {
                Width = 26,
                Height = 26,
                CornerRadius = new CornerRadius(5),
                BorderBrush = ThemeBrush("BorderStrong"),
                BorderThickness = new Thickness(1),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            Grid.SetColumn(swatch, 2);
            rowGrid.Children.Add(swatch);

            var pick = MakeToolButton(polish ? "Edytuj" : "Edit");
            pick.MinWidth = 62;
            pick.Margin = new Thickness(5, 0, 0, 0);
            Grid.SetColumn(pick, 3);
            rowGrid.Children.Add(pick);

            // Per-row local function that captures this row's box, swatch and field. It runs the
            // setter with the normalised text, rebuilds the swatch from the getter, then applies
            // the whole working palette. Any exception skips the remaining steps. When showErrors
            // is false the exception is swallowed, so typing half a value produces no message box.
            void ReadFromInput(bool showErrors)
            {
                try
                {
                    field.Item3(NormaliseThemeColour(box.Text));
                    swatch.Background = new SolidColorBrush(ParseThemeBrush(field.Item2()).Color);
                    ApplyThemePalette(working);
                }
                catch
                {
                    if (showErrors)
                    {
                        System.Windows.MessageBox.Show(
                            polish ? "Użyj wartości HEX w formacie #RRGGBB albo #AARRGGBB." : "Use a HEX value in #RRGGBB or #AARRGGBB format.",
                            "BridaTec",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }

            // The first call paints the swatch from the palette's current value, with errors
            // suppressed.
            ReadFromInput(false);
            box.TextChanged += (_, _) => ReadFromInput(false);
            // The picker opens on the row's current value, and null means it was closed without
            // Use colour, so nothing changes. Setting box.Text already triggers a silent read
            // through TextChanged. The explicit call with true then warns if the value is still
            // rejected.
            pick.Click += (_, _) =>
            {
                var picked = ShowThemeColourPicker(field.Item1, field.Item2());
                if (picked == null) return;
                box.Text = NormaliseThemeColour(picked);
                ReadFromInput(true);
            };

            list.Children.Add(rowGrid);
        }

        var bottom = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        bottom.ColumnDefinitions.Add(new ColumnDefinition());
        bottom.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var note = new TextBlock
        {
            Text = polish ? "Zmiany są podglądane na żywo. Anuluj przywróci poprzedni motyw." : "Changes preview live. Cancel restores your previous theme.",
            FontSize = 11,
            Foreground = ThemeBrush("TextMuted"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };
        bottom.Children.Add(note);
        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        var cancel = MakeToolButton(polish ? "Anuluj" : "Cancel");
        var save = MakeToolButton(polish ? "Zapisz motyw" : "Save theme");
        save.BorderBrush = ThemeBrush("Accent");
        buttons.Children.Add(cancel);
        buttons.Children.Add(save);
        Grid.SetColumn(buttons, 1);
        bottom.Children.Add(buttons);
        Grid.SetRow(bottom, 3);
        root.Children.Add(bottom);

        // Restores the tag and a fresh clone, so previousPalette itself is never handed out and
        // can be cloned again. Because saved is still false, the Closed handler also runs when
        // Close fires.
        cancel.Click += (_, _) =>
        {
            _currentThemeTag = previousTag;
            _currentThemePalette = previousPalette.Clone();
            ApplyThemeTag(previousTag, false);
            ApplyThemeTag(previousTag, false);
            window.Close();
        };
        save.Click += (_, _) =>
        {
            try
            {
                // The trimmed name must be non-empty, contain no backslash and not be a
                // BuiltInThemes key. A failure throws, the catch below shows the message, and the
                // dialog stays open.
                string name = nameBox.Text.Trim();
                if (name.Length == 0 || name.Contains('\\') || BuiltInThemes.ContainsKey(name)) throw new ArgumentException(polish ? "Podaj inną nazwę motywu." : "Choose another theme name.");
                // The overwrite prompt appears only when the name differs, ignoring case, from the
                // theme being edited and a custom theme of that name already exists. Declining
                // keeps the dialog open. Example: editing "Custom:Ocean" and saving as "ocean"
                // gives no prompt.
                if (!string.Equals("Custom:" + name, previousTag, StringComparison.OrdinalIgnoreCase) && CustomThemeExists(name) &&
                    !ShowSysConfirm(polish ? "Zastąpić motyw?" : "Replace theme?", polish ? $"Motyw „{name}” już istnieje. Zastąpić go?" : $"'{name}' already exists. Replace it?", polish ? "Zastąp" : "Replace", polish ? "Anuluj" : "Cancel"))
                    return;
                // A false return becomes an exception, so the message box appears and saved stays
                // false.
                if (!SaveCustomTheme(name, working)) throw new InvalidOperationException(polish ? "BridaTec nie mógł zapisać motywu." : "BridaTec could not save this theme.");
                // Refreshes the custom theme items and applies the new tag before marking saved.
                // saved must be true before Close, or the Closed handler would revert the theme
                // just saved.
                ReloadCustomThemeItems("Custom:" + name);
                ApplyThemeTag("Custom:" + name, true);
                saved = true;
                window.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "BridaTec", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        };
        // Runs on every close path: the header close button, Cancel and the title bar. Whenever
        // saved is false it reverts the tag and palette, reapplies the earlier tag and refreshes
        // the custom theme items with it.
        window.Closed += (_, _) => { if (!saved) { _currentThemeTag = previousTag; _currentThemePalette = previousPalette.Clone(); ApplyThemeTag(previousTag, false); ReloadCustomThemeItems(previousTag); } };
        window.Content = root;
        // Preselects the name so typing replaces it.
        nameBox.SelectAll();
        window.ShowDialog();
    }

    /// <summary>
    /// Modal RGB/hex picker that returns a normalised hex string from TryParseThemeColour, or null
    /// when the user leaves without choosing.
    /// </summary>
    string? ShowThemeColourPicker(string title, string initial)
    {
        // An unparseable starting value falls back to opaque white.
        if (!TryParseThemeColour(initial, out var color, out var hex))
        {
            color = Colors.White;
            hex = "#FFFFFF";
        }

        bool polish = _language == "pl-PL";
        var window = CreateToolWindow(title, 470, 470);
        window.ResizeMode = ResizeMode.NoResize;
        var panel = new StackPanel { Margin = new Thickness(22) };
        var preview = new Border
        {
            Height = 74,
            CornerRadius = new CornerRadius(9),
            BorderThickness = new Thickness(1),
            BorderBrush = ThemeBrush("BorderStrong"),
            Background = new SolidColorBrush(color),
            Margin = new Thickness(0, 0, 0, 16)
        };
        panel.Children.Add(preview);

        var hexRow = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        hexRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
        hexRow.ColumnDefinitions.Add(new ColumnDefinition());
        hexRow.Children.Add(new TextBlock { Text = "HEX", Foreground = ThemeBrush("TextSecondary"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
        TextBox hexBox = new()
        {
            Text = hex,
            Height = 34,
            Padding = new Thickness(9, 6, 9, 6),
            Background = ThemeBrush("InputBackground"),
            Foreground = ThemeBrush("TextPrimary"),
            BorderBrush = ThemeBrush("BorderStrong")
        };
        Grid.SetColumn(hexBox, 1);
        hexRow.Children.Add(hexBox);
        panel.Children.Add(hexRow);

        // Re-entrancy flag: changing a slider or the hex box in code raises its change event
        // again. The handlers return early while the flag is set, which stops endless update
        // loops.
        bool updating = false;
        // Pairs each slider with its numeric label so SyncFromColor can refresh all the labels in
        // one pass.
        List<(Slider Slider, TextBlock Value)> sliders = new();
        // Builds one 0–255 slider row and appends it to the panel. The call order R, G, B below
        // sets the on-screen order.
        Slider MakeSlider(string name, byte value)
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48) });
            grid.Children.Add(new TextBlock { Text = name, Foreground = ThemeBrush("TextSecondary"), VerticalAlignment = System.Windows.VerticalAlignment.Center });
            var slider = new Slider { Minimum = 0, Maximum = 255, Value = value, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            Grid.SetColumn(slider, 1);
            grid.Children.Add(slider);
            var number = new TextBlock { Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture), Foreground = ThemeBrush("TextSecondary"), TextAlignment = System.Windows.TextAlignment.Right, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            Grid.SetColumn(number, 2);
            grid.Children.Add(number);
            sliders.Add((slider, number));
            panel.Children.Add(grid);
            return slider;
        }

        var red = MakeSlider("R", color.R);
        var green = MakeSlider("G", color.G);
        var blue = MakeSlider("B", color.B);

        // Pushes one colour to every control while holding the flag. Hex output drops alpha when
        // it is opaque: A=255, R=16, G=32, B=48 gives "#102030", while A=128 with the same
        // channels gives "#80102030".
        void SyncFromColor(Color next)
        {
            if (updating) return;
            updating = true;
            red.Value = next.R;
            green.Value = next.G;
            blue.Value = next.B;
            hexBox.Text = next.A == 255 ? $"#{next.R:X2}{next.G:X2}{next.B:X2}" : $"#{next.A:X2}{next.R:X2}{next.G:X2}{next.B:X2}";
            preview.Background = new SolidColorBrush(next);
            // Labels re-read the sliders after assignment and truncate with (int).
            foreach (var pair in sliders)
                pair.Value.Text = ((int)pair.Slider.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            updating = false;
        }

        // The sliders carry no alpha, so alpha comes from the current preview brush, keeping any
        // transparency entered as hex. Slider values are doubles, and (byte) truncates, so 127.9
        // becomes 127.
        void SyncFromSliders(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updating) return;
            SyncFromColor(Color.FromArgb(((SolidColorBrush)preview.Background).Color.A, (byte)red.Value, (byte)green.Value, (byte)blue.Value));
        }

        // Only parseable text updates the other controls, so invalid input leaves them as they
        // were while typing. SyncFromColor rewrites the box in its own format. If that still
        // differs from the normalised form, the box is set again with the flag held so it does not
        // recurse.
        void SyncFromHex(object? sender, TextChangedEventArgs e)
        {
            if (updating) return;
            if (TryParseThemeColour(hexBox.Text, out var next, out var normalised))
            {
                SyncFromColor(next);
                if (!string.Equals(hexBox.Text, normalised, StringComparison.OrdinalIgnoreCase))
                {
                    updating = true;
                    hexBox.Text = normalised;
                    updating = false;
                }
            }
        }

        red.ValueChanged += SyncFromSliders;
        green.ValueChanged += SyncFromSliders;
        blue.ValueChanged += SyncFromSliders;
        hexBox.TextChanged += SyncFromHex;

        var buttons = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 20, 0, 0) };
        var cancel = MakeToolButton(polish ? "Anuluj" : "Cancel");
        var use = MakeToolButton(polish ? "Użyj koloru" : "Use colour");
        use.BorderBrush = ThemeBrush("Accent");
        // Stays null unless Use colour finds parseable text, so Cancel and the title-bar close
        // both return null.
        string? result = null;
        cancel.Click += (_, _) => window.Close();
        use.Click += (_, _) =>
        {
            // With unparseable text, Use colour does nothing and the window stays open.
            if (TryParseThemeColour(hexBox.Text, out _, out var normalised))
            {
                result = normalised;
                window.Close();
            }
        };
        buttons.Children.Add(cancel);
        buttons.Children.Add(use);
        panel.Children.Add(buttons);

        window.Content = panel;
        window.ShowDialog();
        return result;
    }
}
