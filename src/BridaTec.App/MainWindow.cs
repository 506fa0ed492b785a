/*
 * Handles three jobs for the main window: theme palettes, Polish text for fixed UI strings, and
 * the wiring of the window's lifetime. Built-in palettes sit in a static dictionary. Custom
 * palettes are registry subkeys under ThemesRegistryPath, with one string value per colour, and
 * each loads over a copy of the Blue palette. The theme combo's "Custom:" items are rebuilt from
 * those subkeys, and ApplyThemeTag falls back to Blue whenever a tag cannot be resolved.
 * Localisation maps English literals to Polish and can also map Polish back to English, so
 * controls can be switched either way. The constructor creates the timers and handlers, Loaded
 * starts them in a fixed order, and Closed stops them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using BridaTec.Core;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Each key is a theme tag as stored by SaveSetting("Theme") and as carried by built-in combo
    /// items, and DeleteCustomTheme refuses to delete these names. "Blue" is used three ways: as
    /// the base for custom palettes, as the fallback theme and as the initial field value. Every
    /// use in this code takes Clone() of an entry rather than the stored instance.
    /// </summary>
    private static readonly Dictionary<string, ThemePalette> BuiltInThemes = new()
    {
        ["Blue"] = new() { WindowBackground = "#121821", SidebarBackground = "#0E151F", PanelBackground = "#1A1D22", PanelAltBackground = "#1E2328", PopupBackground = "#0D1117", InputBackground = "#0A0F16", PanelBorder = "#273349", BorderStrong = "#3058E8", Accent = "#3058E8", AccentSecondary = "#1D4ED8", AccentBright = "#5BA8FF", AccentDark = "#1D4ED8", HoverBackground = "#24314A", PressedBackground = "#17314E", SelectedBackground = "#17304E", TextPrimary = "#FFF5EC", TextSecondary = "#D6CFC6", TextMuted = "#99928A", ScrollTrack = "#151D2A", Warning = "#FFD166", Danger = "#E63946", Success = "#35C88F", ChartCpu = "#3058E8", ChartGpu = "#35C88F", ChartRam = "#5BA8FF", ChartNetwork = "#FFD166", ChartStorage = "#1D4ED8" },
        ["Purple"] = new() { WindowBackground = "#1A1321", SidebarBackground = "#140E1F", PanelBackground = "#221F2A", PanelAltBackground = "#262130", PopupBackground = "#1A1420", InputBackground = "#110D18", PanelBorder = "#382C45", BorderStrong = "#7E4DDB", Accent = "#7E4DDB", AccentSecondary = "#C05CDB", AccentBright = "#D18CFF", AccentDark = "#6333B5", HoverBackground = "#2A2238", PressedBackground = "#24283C", SelectedBackground = "#27213A", TextPrimary = "#F7F0FF", TextSecondary = "#D8CCE8", TextMuted = "#988BA7", ScrollTrack = "#1B172A", Warning = "#FFD166", Danger = "#E63946", Success = "#35C88F", ChartCpu = "#7E4DDB", ChartGpu = "#35C88F", ChartRam = "#D18CFF", ChartNetwork = "#FFD166", ChartStorage = "#6333B5" },
        ["Green"] = new() { WindowBackground = "#101C17", SidebarBackground = "#0D1A17", PanelBackground = "#151E1B", PanelAltBackground = "#192320", PopupBackground = "#0E1613", InputBackground = "#0A110F", PanelBorder = "#1E3A43", BorderStrong = "#006A71", Accent = "#006A71", AccentSecondary = "#2E8B57", AccentBright = "#35C88F", AccentDark = "#005158", HoverBackground = "#1E3431", PressedBackground = "#173933", SelectedBackground = "#17333D", TextPrimary = "#EFFFF6", TextSecondary = "#C8D8D0", TextMuted = "#8A9A94", ScrollTrack = "#0B1713", Warning = "#FFD166", Danger = "#E63946", Success = "#35C88F", ChartCpu = "#006A71", ChartGpu = "#8FE7B8", ChartRam = "#B8F0C4", ChartNetwork = "#FFD166", ChartStorage = "#005158" },
        ["Yellow"] = new() { WindowBackground = "#211D12", SidebarBackground = "#1A170E", PanelBackground = "#2B241A", PanelAltBackground = "#312A1F", PopupBackground = "#1F1A12", InputBackground = "#140F0B", PanelBorder = "#43331F", BorderStrong = "#E9C46A", Accent = "#E9C46A", AccentSecondary = "#F4A261", AccentBright = "#FFD999", AccentDark = "#C9952B", HoverBackground = "#35291C", PressedBackground = "#2A2F24", SelectedBackground = "#33311F", TextPrimary = "#FFF8E1", TextSecondary = "#D8CFBC", TextMuted = "#A89A85", ScrollTrack = "#1C1610", Warning = "#F4A261", Danger = "#E63946", Success = "#35C88F", ChartCpu = "#E9C46A", ChartGpu = "#35C88F", ChartRam = "#FFD999", ChartNetwork = "#F4A261", ChartStorage = "#C9952B" },
        ["Cyberpunk"] = new() { WindowBackground = "#070C13", SidebarBackground = "#050910", PanelBackground = "#0C1420", PanelAltBackground = "#101A28", PopupBackground = "#06101B", InputBackground = "#030911", PanelBorder = "#155E75", BorderStrong = "#21A8FF", Accent = "#21A8FF", AccentSecondary = "#D946EF", AccentBright = "#38E8FF", AccentDark = "#0891B2", HoverBackground = "#10303E", PressedBackground = "#132535", SelectedBackground = "#12263A", TextPrimary = "#F0FFFF", TextSecondary = "#A5C9CF", TextMuted = "#678088", ScrollTrack = "#07111B", Warning = "#FFCF5A", Danger = "#FF4D8D", Success = "#35F0A5", ChartCpu = "#21A8FF", ChartGpu = "#35F0A5", ChartRam = "#D946EF", ChartNetwork = "#38E8FF", ChartStorage = "#0891B2" },
    };

    /// <summary>
    /// Keys are full English tooltip texts and values their Polish versions. The dictionary uses
    /// the default ordinal, case-sensitive comparer, so an English tooltip in the markup must match
    /// its key character for character to be found.
    /// </summary>
    private static readonly Dictionary<string, string> PolishToolTips = new()
    {
        ["How often BridaTec refreshes CPU, GPU, RAM, network, latency and frame-rate values. Module visibility has no effect on this. More responsive still means more background sampling, UI work and helper output; it is not a passive display mode."] = "Jak często BridaTec odświeża parametry procesora, karty graficznej, pamięci RAM, sieci, opóźnienia i liczby klatek. Widoczność modułów na te wartości nie wpływa. Wyższa reaktywność oznacza więcej próbkowania w tle, pracy interfejsu i danych pomocniczych; nie jest to bierny tryb wyświetlania.",
        ["How closing the main BridaTec window behaves. Exit closes BridaTec. Minimise to tray hides the main window, leaves monitoring/notifications running and lets you reopen BridaTec from the tray icon."] = "Działanie zamknięcia głównego okna BridaTec. Zamknij kończy pracę programu. Minimalizuj do zasobnika ukrywa okno główne, pozostawia uruchomione monitorowanie i powiadomienia oraz umożliwia ponowne otwarcie BridaTec z ikony w zasobniku.",
        ["Application language. UK English is the built-in default; Polish uses normal local text throughout the application where configured."] = "Język aplikacji. Angielski (Wielka Brytania) jest wbudowanym ustawieniem domyślnym; polski używa zwykłego tłumaczenia lokalnego w całej aplikacji.",
        ["Built-in BridaTec themes use the app's full modern colour palette. Custom uses the RGB Editor and saves your colours as custom theme. Restart Required means Windows documents this hardware/accessibility setting as one that may require restarting the app or Windows for unrestricted support."] = "Wbudowane motywy BridaTec korzystają z pełnej nowoczesnej palety kolorów aplikacji. Własny motyw używa Edytora RGB i zapisuje kolory jako własny. Wymagane ponowne uruchomienie oznacza, że Windows opisuje to ustawienie sprzętowe lub dostępności jako takie, które może wymagać ponownego uruchomienia aplikacji lub Windows dla pełnej obsługi.",
        ["Compact Mode stays on the chosen monitor so it does not get lost on another display."] = "Tryb kompaktowy pozostaje na wybranym monitorze, dzięki czemu nie zostanie zgubiony na innym wyświetlaczu.",
        ["Temperatures can be shown in Celsius or Fahrenheit."] = "Temperatury mogą być wyświetlane w stopniach Celsjusza lub Fahrenheita.",
        ["Network speeds can be shown in megabytes per second or megabits per second."] = "Szybkości sieci mogą być wyświetlane w megabajtach na sekundę lub megabitach na sekundę.",
        ["Visible processes use more than one per cent CPU. Hidden returns the panel back into normal layout flow. Small keeps the original row size. Normal adds vertical breathing room while keeping short CPU, GPU and RAM bars. Big roughly doubles the process row height for easier reading and clicking."] = "Widoczne procesy powyżej 1% CPU. Ukryte przywraca panel do normalnego przepływu układu. Małe zachowuje oryginalny rozmiar wiersza. Normalne dodaje przestrzeń pionową, zachowując krótkie paski CPU, GPU i RAM. Duże zwiększa wysokość wiersza procesu niemal dwukrotnie, co ułatwia odczyt i klikanie.",
        ["The chart always covers the selected recent period only. It is not a persistent lifetime history. Five minutes is the default and retains up to the currently supported recent window; changing the range does not delete other settings."] = "Wykres zawsze obejmuje wyłącznie wybrany ostatni okres. Nie jest to trwała historia od początku działania. Domyślne ustawienie to pięć minut i przechowuje do obecnie obsługiwanego ostatniego okna; zmiana zakresu nie usuwa innych ustawień.",
        ["Shows a floating monitor above other windows, with draggable placement, edge snapping and Esc return."] = "Pokazuje pływający monitor nad innymi oknami, z możliwością przeciągania, przyciągania do krawędzi i powrotu klawiszem Esc.",
        ["Opens Compact Mode and leaves Windows free to manage focus. Temporary overlap is acceptable while running a game or alt-tabbing."] = "Otwiera tryb kompaktowy i pozostawia systemowi Windows zarządzanie fokusem okna. Chwilowe nakładanie się okien jest akceptowalne podczas grania lub przełączania okien.",
        ["16:9 is suited to 1080p/1440p/4K, 4:3 to active 1024x768 machines, 16:10 to standard 1440x900/1920x1200, and 21:9 to ultrawide."] = "16:9 pasuje do 1080p/1440p/4K, 4:3 do maszyn pracujących 1024x768, 16:10 do standardowych 1440x900/1920x1200, a 21:9 do ultraszerokich.",
        ["Click any available value to set a new shortcut; press Backspace to clear it. Unique accelerator keys are assigned by default. The global compact shortcut restores the main window if minimised or tray-hidden."] = "Kliknij dostępną wartość, aby ustawić nowy skrót; naciśnij Backspace, aby go wyczyścić. Domyślnie przypisywane są unikalne klawisze akceleracyjne. Globalny skrót trybu kompaktowego przywraca okno główne, jeśli jest zminimalizowane lub ukryte w zasobniku.",
    };

    /// <summary>
    /// Maps exact English control content to Polish. Two spellings of the tray option map to the
    /// same Polish text. CanonicalEnglishLiteral scans values to find their key, so for a shared
    /// Polish value it returns whichever key the enumeration meets first.
    /// </summary>
    private static readonly Dictionary<string, string> PolishStaticUi = new()
    {
        ["Dashboard"] = "Panel",
        ["Customise"] = "Dostosuj",
        ["Reset"] = "Zresetuj",
        ["Settings"] = "Ustawienia",
        ["Polling Interval"] = "Interwał odświeżania",
        ["Language"] = "Język",
        ["Theme"] = "Motyw",
        ["Restart Required"] = "Wymaga restartu",
        ["Pose React Avatar"] = "Przyszła funkcja — Pose React AI",
        ["Start Minimised"] = "Uruchom zminimalizowany",
        ["Minimize To Tray"] = "Minimalizuj do zasobnika",
        ["Close Behaviour"] = "Zamknięcie",
        ["Exit"] = "Zakończ",
        ["Minimise To Tray"] = "Minimalizuj do zasobnika",
        ["Temperature"] = "Temperatura",
        ["Data Rate Unit"] = "Jednostka transferu",
        ["Compact Mode Hotkey"] = "Skrót trybu kompaktowego",
        ["Overlay Mode Hotkey"] = "Skrót monitora overlay",
        ["Compact Window Size"] = "Rozmiar okna kompaktowego",
        ["Overlay Window Size"] = "Rozmiar monitora overlay",
        ["Launch Display Mode"] = "Tryb startowy Komandor",
        ["Launch Commander Compact Mode"] = "Uruchamiaj Komandor w trybie kompaktowym",
        ["Launch Commander Overlay Mode"] = "Uruchamiaj Komandor w trybie overlay",
        ["Click to set"] = "Kliknij i wpisz skrót",
        ["15x to begin"] = "Rozpocznij przy 15x",
        ["Custom"] = "Własny",
        ["New Profile"] = "Nowy profil",
        ["Edit this profile as required."] = "Wyceń ten profil.",
        ["Bossman of Chumley, Lord Protector of the Yorklands, Commander of Bridatec and of his Imperial Highness' Err... Awaiting reality of Windows as so much more orientated towards fools."] = "Panie Chumley, Lordzie Protektorze Nadrynnych Ziem, Dowódco Bridatecu i Mojej Jego Cesarskiej Wysokości Err... Czekający na rzeczywistość systemu Windows tak bardziej ukierunkowaną na głupców.",
        ["Set Settings Back to Default"] = "Przywróć ustawienia domyślne",
        ["This will reset all interface settings to their default values. This cannot be undone."] = "To przywróci wszystkie ustawienia interfejsu do wartości domyślnych. Tej operacji nie można cofnąć.",
        ["Module Visibility"] = "Widoczność modułu",
        ["CPU Module"] = "Moduł procesora",
        ["Show CPU"] = "Pokaż procesor",
        ["GPU Module"] = "Moduł karty graficznej",
        ["Show GPU"] = "Pokaż kartę graficzną",
        ["RAM Module"] = "Moduł RAM",
        ["Show RAM"] = "Pokaż RAM",
        ["Network Module"] = "Moduł sieci",
        ["Show Network"] = "Pokaż sieć",
        ["Frame Rate Module"] = "Moduł liczby klatek",
        ["Show Frame Rate"] = "Pokaż liczbę klatek",
        ["Top Processes Module"] = "Moduł procesów",
        ["Show Top Processes"] = "Pokaż procesy",
        ["Visible Processes"] = "Widoczne procesy",
        ["Process Row Height"] = "Wysokość wiersza procesu",
        ["Small"] = "Mały",
        ["Normal"] = "Normalny",
        ["Big"] = "Duży",
        ["Storage Module"] = "Moduł dysków",
        ["Show Storage"] = "Pokaż dyski",
        ["Pin Storage To Dashboard (Not Selectable)"] = "Przypnij dyski do panelu (brak pulpitu)",
        ["Use system SSD in Storage by default"] = "Domyślnie używaj dysku systemowego w Dyskach",
        ["Lock Storage To System SSD"] = "Zablokuj dyski do dysku systemowego",
        ["Session Player Profile"] = "Profil gracza sesji",
        ["Default Profile"] = "Profil domyślny",
        ["Create Player Profile"] = "Utwórz profil gracza",
        ["Save Player Profile"] = "Zapisz profil gracza",
        ["Delete Player Profile"] = "Usuń profil gracza",
        ["On Screen Hardware Data"] = "Dane sprzętowe na ekranie",
        ["Dashboard Hardware Display"] = "Panel danych sprzętowych",
        ["Frames Per Second (DLSS, FSR, None)"] = "Liczba klatek na sekundę (DLSS, FSR, brak)",
        ["CPU Usage, Clock and Temperature"] = "Użycie procesora, zegar i temperatura",
        ["GPU Usage, Clock and Temperature"] = "Użycie karty graficznej, zegar i temperatura",
        ["GPU Memory and RAM Clock"] = "Pamięć karty graficznej i zegar RAM",
        ["RAM Usage"] = "Użycie pamięci RAM",
        ["Network Speed"] = "Szybkość sieci",
        ["Network Latency"] = "Opóźnienie sieci",
        ["Click Component Headers to Customise"] = "Kliknij nagłówki modułów, aby dostosować",
        ["Critical Notifications"] = "Powiadomienia krytyczne",
        ["CPU Overheating Alerts"] = "Alerty przegrzania procesora",
        ["GPU Overheating Alerts"] = "Alerty przegrzania karty graficznej",
        ["RAM Usage Alerts"] = "Alerty użycia pamięci RAM",
        ["Notification Delivery"] = "Dostarczanie powiadomień",
        ["Must be disabled to use in game."] = "Musi być wyłączone, aby używać w grze.",
        ["No notifications"] = "Brak powiadomień",
        ["BridaTec Customise"] = "Dostosowanie BridaTec",
        ["Test Notification"] = "Test powiadomienia",
        ["Notifications"] = "Powiadomienia",
        ["Recent alerts and system events"] = "Ostatnie alerty i zdarzenia systemowe",
        ["Mark All Read"] = "Oznacz wszystkie jako przeczytane",
        ["Clear"] = "Wyczyść",
        ["Clock Rate"] = "Zegar",
        ["Utilisation"] = "Użycie",
        ["VRAM"] = "VRAM",
        ["Sole FPS monitoring app! No other FPS utility supports DLSS!"] = "Jedyna aplikacja monitorująca FPS! Żadne inne narzędzie FPS nie obsługuje DLSS!",
        ["Recent History"] = "Ostatnia historia",
        ["Max"] = "Maks",
        ["Peak"] = "Szczyt",
        ["Network I/O"] = "Wejście/wyjście sieciowe",
        ["Download"] = "Pobieranie",
        ["Upload"] = "Wysyłanie",
        ["Refresh"] = "Odśwież",
        ["Notation:"] = "Zapis:",
        ["Swap or Disk Space"] = "Wejście/wyjście",
    };

    /// <summary>
    /// Copies every PolishStaticUi entry first and then adds more through the indexer, so a
    /// repeated key would replace the copied value instead of throwing. Entries such as " seconds"
    /// keep their leading space because they are matched exactly as suffix fragments.
    /// </summary>
    private static readonly Dictionary<string, string> PolishUiExpanded = new(PolishStaticUi)
    {
        ["Create Default Profile"] = "Utwórz profil domyślny",
        ["Run Full Keyfinder Stress Test"] = "Uruchom test obciążeniowy Keyfinder",
        ["CPU Utilisation"] = "Użycie procesora",
        ["GPU Utilisation"] = "Użycie karty graficznej",
        ["RAM Utilisation"] = "Użycie pamięci RAM",
        ["Set pinned Players Profile as active profile"] = "Ustaw przypięty profil gracza jako aktywny profil",
        ["Graph Range"] = "Zakres wykresu",
        ["Commander Compact Mode Size"] = "Rozmiar Komandora w trybie kompaktowym",
        ["Close"] = "Zamknij",
        ["Compact Focus"] = "Tryb kompaktowy",
        ["Open BridaTec Dashboard"] = "Otwórz panel BridaTec",
        ["Overlay Monitor"] = "Monitor overlay",
        ["AMD FidelityFX Super Resolution"] = "AMD FidelityFX Super Resolution",
        ["NVIDIA Deep Learning Super Sampling"] = "NVIDIA Deep Learning Super Sampling",
        ["Chart History Window Enlargement, Scaling and Legend"] = "Powiększenie okna historii wykresu, skalowanie i legenda",
        ["Hard drive space status (default off, can be disabled in Settings)"] = "Wykrywanie stanu miejsca na dysku (domyślnie wyłączone, można wyłączyć w Ustawieniach)",
        ["CPU Overheating Notification Threshold"] = "Próg powiadomienia o przegrzaniu procesora",
        ["GPU Overheating Notification Threshold"] = "Próg powiadomienia o przegrzaniu karty graficznej",
        ["RAM Usage Notification Threshold"] = "Próg powiadomienia o użyciu pamięci RAM",
        ["CPU temperature per core and package temperature"] = "Temperatura procesora per rdzeń i temperatura pakietu",
        ["Per-drive activity, temperature, SMART health and space"] = "Aktywność dysków, temperatura, SMART i miejsce",
        ["System-disk pick highlighted (storage activity), not app-level I/O proof"] = "Wybór systemowego wyróżniony (aktywność dysków), nie dowód wejścia/wyjścia na poziomie aplikacji",
        ["System Drive"] = "Dysk systemowy",
        ["Watch Windows for new updates and changelists from GitHub releases"] = "Sprawdzaj Windows w poszukiwaniu aktualizacji i list zmian z wydań GitHub",
        [" seconds"] = " sekund",
        [" minute"] = " minuta",
        [" minutes"] = " minut",
        ["Compare online and local app version"] = "Porównaj wersję online z lokalną wersją aplikacji",
        ["Compare"] = "Porównaj",
        ["Update BridaTec"] = "Zaktualizuj BridaTec",
        ["Don't Update - Ignore"] = "Nie aktualizuj — ignoruj",
        ["Detected UUID (low confidence)"] = "Wykryty UUID (niska pewność)",
        ["Log Review"] = "Dziennik",
        ["Activity Over Time"] = "Aktywność w czasie",
        ["Activity Map Over Time"] = "Mapa aktywności w czasie",
        ["I/O Heat Map Across This System’s Lifetime+"] = "Mapa ciepła I/O przez cały czas używania systemu+",
        ["Read"] = "Odczyt",
        ["Write"] = "Zapis",
        ["Total"] = "Łącznie",
    };

    /// <summary>
    /// Returns null when the theme subkey is missing or any registry error occurs. Otherwise it
    /// starts from a clone of Blue, so each colour value that is absent or not a string keeps
    /// Blue's colour. Values are taken as stored and are not checked to be valid colour text.
    /// </summary>
    private ThemePalette? LoadCustomTheme(string name)
    {
        try
        {
            using var themes = Registry.CurrentUser.OpenSubKey(ThemesRegistryPath);
            // When the parent themes key does not exist, `themes` is null, which makes `key` null
            // and gives the null return below.
            using var key = themes?.OpenSubKey(name);
            if (key is null) return null;
            // Starting from Blue means a theme saved with only some values still yields a complete
            // palette, for example one holding only Accent gets Blue's other 26 colours.
            var palette = BuiltInThemes["Blue"].Clone();
            palette.WindowBackground = ReadColour("WindowBackground", palette.WindowBackground);
            palette.SidebarBackground = ReadColour("SidebarBackground", palette.SidebarBackground);
            palette.PanelBackground = ReadColour("PanelBackground", palette.PanelBackground);
            palette.PanelAltBackground = ReadColour("PanelAltBackground", palette.PanelAltBackground);
            palette.PopupBackground = ReadColour("PopupBackground", palette.PopupBackground);
            palette.InputBackground = ReadColour("InputBackground", palette.InputBackground);
            palette.PanelBorder = ReadColour("PanelBorder", palette.PanelBorder);
            palette.BorderStrong = ReadColour("BorderStrong", palette.BorderStrong);
            palette.Accent = ReadColour("Accent", palette.Accent);
            palette.AccentSecondary = ReadColour("AccentSecondary", palette.AccentSecondary);
            palette.AccentBright = ReadColour("AccentBright", palette.AccentBright);
            palette.AccentDark = ReadColour("AccentDark", palette.AccentDark);
            palette.HoverBackground = ReadColour("HoverBackground", palette.HoverBackground);
            palette.PressedBackground = ReadColour("PressedBackground", palette.PressedBackground);
            palette.SelectedBackground = ReadColour("SelectedBackground", palette.SelectedBackground);
            palette.TextPrimary = ReadColour("TextPrimary", palette.TextPrimary);
            palette.TextSecondary = ReadColour("TextSecondary", palette.TextSecondary);
            palette.TextMuted = ReadColour("TextMuted", palette.TextMuted);
            palette.ScrollTrack = ReadColour("ScrollTrack", palette.ScrollTrack);
            palette.Warning = ReadColour("Warning", palette.Warning);
            palette.Danger = ReadColour("Danger", palette.Danger);
            palette.Success = ReadColour("Success", palette.Success);
            palette.ChartCpu = ReadColour("ChartCpu", palette.ChartCpu);
            palette.ChartGpu = ReadColour("ChartGpu", palette.ChartGpu);
            palette.ChartRam = ReadColour("ChartRam", palette.ChartRam);
            palette.ChartNetwork = ReadColour("ChartNetwork", palette.ChartNetwork);
            palette.ChartStorage = ReadColour("ChartStorage", palette.ChartStorage);
            return palette;

            // A local function declared after the return is still in scope; `as string` makes
            // non-string registry values (such as a DWORD) fall back rather than throw.
            string ReadColour(string valueName, string fallback) =>
                key?.GetValue(valueName) as string ?? fallback;
        }
        catch
        {
            // ApplyThemeTag treats this null the same as an unknown tag and switches to Blue.
            return null;
        }
    }

    /// <summary>
    /// CreateSubKey opens the subkey or creates it, so saving under an existing name overwrites its
    /// 27 values in place. Each value is written as a string. If an exception stops the writes
    /// partway, the values already written stay and the method returns false.
    /// </summary>
    private bool SaveCustomTheme(string name, ThemePalette p)
    {
        try
        {
            using var themes = Registry.CurrentUser.CreateSubKey(ThemesRegistryPath);
            using var key = themes?.CreateSubKey(name);
            if (key is null) return false;
            key.SetValue("WindowBackground", p.WindowBackground);
            key.SetValue("SidebarBackground", p.SidebarBackground);
            key.SetValue("PanelBackground", p.PanelBackground);
            key.SetValue("PanelAltBackground", p.PanelAltBackground);
            key.SetValue("PopupBackground", p.PopupBackground);
            key.SetValue("InputBackground", p.InputBackground);
            key.SetValue("PanelBorder", p.PanelBorder);
            key.SetValue("BorderStrong", p.BorderStrong);
            key.SetValue("Accent", p.Accent);
            key.SetValue("AccentSecondary", p.AccentSecondary);
            key.SetValue("AccentBright", p.AccentBright);
            key.SetValue("AccentDark", p.AccentDark);
            key.SetValue("HoverBackground", p.HoverBackground);
            key.SetValue("PressedBackground", p.PressedBackground);
            key.SetValue("SelectedBackground", p.SelectedBackground);
            key.SetValue("TextPrimary", p.TextPrimary);
            key.SetValue("TextSecondary", p.TextSecondary);
            key.SetValue("TextMuted", p.TextMuted);
            key.SetValue("ScrollTrack", p.ScrollTrack);
            key.SetValue("Warning", p.Warning);
            key.SetValue("Danger", p.Danger);
            key.SetValue("Success", p.Success);
            key.SetValue("ChartCpu", p.ChartCpu);
            key.SetValue("ChartGpu", p.ChartGpu);
            key.SetValue("ChartRam", p.ChartRam);
            key.SetValue("ChartNetwork", p.ChartNetwork);
            key.SetValue("ChartStorage", p.ChartStorage);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Registry key names are case-insensitive, so "Night" and "night" count as the same theme; any
    /// registry error is reported as "does not exist".
    /// </summary>
    private bool CustomThemeExists(string name)
    {
        try
        {
            using var themes = Registry.CurrentUser.OpenSubKey(ThemesRegistryPath);
            using var key = themes?.OpenSubKey(name);
            return key is not null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Blank names and exact built-in keys are rejected before the registry is touched.
    /// </summary>
    private bool DeleteCustomTheme(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || BuiltInThemes.ContainsKey(name)) return false;
        try
        {
            // Opened writable because deleting a subkey requires write access on its parent.
            using var themes = Registry.CurrentUser.OpenSubKey(ThemesRegistryPath, true);
            // Existence is checked case-insensitively first so a missing theme returns false;
            // DeleteSubKeyTree is then told not to throw on a missing key and removes any nested
            // subkeys too.
            if (themes is null || !themes.GetSubKeyNames().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                return false;
            themes.DeleteSubKeyTree(name, false);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Finds the button by name, so the method does nothing if the markup lacks it. When no
    /// ComboBoxItem is selected it falls back to _currentThemeTag. Example: "Custom:Night" makes
    /// the button visible and enabled, while "Blue" collapses and disables it.
    /// </summary>
    private void UpdateThemeDeleteButtonState()
    {
        if (FindName("DeleteThemeButton") is not Button deleteButton || ThemeCombo is null) return;
        var tag = (ThemeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? _currentThemeTag;
        bool isCustom = tag.StartsWith("Custom:", StringComparison.OrdinalIgnoreCase);
        deleteButton.Visibility = isCustom ? Visibility.Visible : Visibility.Collapsed;
        deleteButton.IsEnabled = isCustom;
    }

    private void DeleteThemeButton_Click(object sender, RoutedEventArgs e)
    {
        var tag = (ThemeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? string.Empty;
        // A non-custom selection cannot be deleted, so the handler only corrects the button's
        // state and leaves.
        if (!tag.StartsWith("Custom:", StringComparison.OrdinalIgnoreCase))
        {
            UpdateThemeDeleteButtonState();
            return;
        }
        // Substring(7) removes the seven-character "Custom:" prefix and Trim drops surrounding
        // spaces, so "Custom: Night " becomes "Night".
        var name = tag.Substring(7).Trim();
        if (string.IsNullOrWhiteSpace(name)) return;
        // Only the exact tag "pl-PL" selects the Polish texts; any other language value gets
        // English.
        bool polish = _language == "pl-PL";
        if (!ShowSysConfirm(
                polish ? "Usuń własny motyw" : "Delete custom theme",
                polish ? $"Usunąć motyw „{name}”? Tej operacji nie można cofnąć." : $"Delete the custom theme '{name}'? This cannot be undone.",
                polish ? "Usuń" : "Delete",
                polish ? "Anuluj" : "Cancel"))
            return;
        // A failed deletion leaves the current theme and combo items untouched and only reports
        // the failure.
        if (!DeleteCustomTheme(name))
        {
            ShowSysMessage(
                polish ? "Nie można usunąć motywu" : "Unable to delete theme",
                polish ? "BridaTec nie mógł usunąć tego motywu." : "BridaTec could not delete this custom theme.",
                "OK");
            return;
        }
        // After a successful delete the window switches to Blue and persists that before
        // rebuilding the combo, so the stored setting never names the removed theme.
        // ReloadCustomThemeItems then drops the deleted item and selects Blue.
        _currentThemeTag = "Blue";
        ApplyThemePalette(BuiltInThemes["Blue"].Clone());
        SaveSetting("Theme", "Blue");
        ReloadCustomThemeItems("Blue");
        UpdateThemeDeleteButtonState();
        AddNotification(
            polish ? "Motyw usunięty" : "Theme deleted",
            polish ? $"Motyw „{name}” został usunięty." : $"'{name}' was deleted.",
            "Info",
            false);
    }

    /// <summary>
    /// Removes every "Custom:" item and re-adds one per registry subkey, in case-insensitive name
    /// order. Registry errors leave the list empty. New items go just before the "CustomEditor"
    /// item, or at the end if that item is absent. Example: items [Blue, Purple, Green, Yellow,
    /// Cyberpunk, CustomEditor] with subkeys "b" and "A" insert A at index 5 and b at 6, and
    /// CustomEditor moves to 7.
    /// </summary>
    private void ReloadCustomThemeItems(string? selectTag = null)
    {
        if (ThemeCombo is null) return;
        // ToList takes a snapshot first, because removing from Items while enumerating it directly
        // would throw.
        foreach (var item in ThemeCombo.Items.OfType<ComboBoxItem>()
                     .Where(i => i.Tag?.ToString()?.StartsWith("Custom:", StringComparison.OrdinalIgnoreCase) ?? false)
                     .ToList())
            ThemeCombo.Items.Remove(item);

        var names = Array.Empty<string>();
        try
        {
            using var themes = Registry.CurrentUser.OpenSubKey(ThemesRegistryPath);
            if (themes is not null)
                names = themes.GetSubKeyNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }
        catch { }

        int insertAt = ThemeCombo.Items.Count;
        for (int i = 0; i < ThemeCombo.Items.Count; i++)
        {
            if (ThemeCombo.Items[i] is ComboBoxItem existing &&
                string.Equals(existing.Tag?.ToString(), "CustomEditor", StringComparison.OrdinalIgnoreCase))
            {
                insertAt = i;
                break;
            }
        }

        foreach (var name in names)
        {
            var item = new ComboBoxItem { Tag = "Custom:" + name, Content = name };
            // New items get the same mouse-up handler that InitialiseComboBoxes attaches to the
            // other combo items, so they select the same way.
            item.PreviewMouseLeftButtonUp += SysComboItem_PreviewMouseLeftButtonUp;
            ThemeCombo.Items.Insert(insertAt++, item);
        }

        // Without a tag the current selection is kept. While it selects a tag,
        // _applyingThemeSelection is raised to mark the change as programmatic, then cleared
        // again.
        if (!string.IsNullOrWhiteSpace(selectTag))
        {
            _applyingThemeSelection = true;
            SelectComboTag(ThemeCombo, selectTag);
            _applyingThemeSelection = false;
        }
        UpdateThemeDeleteButtonState();
    }

    /// <summary>
    /// Resolves a tag in three steps: an exact built-in key, then a "Custom:" tag loaded from the
    /// registry, and otherwise Blue. The tag actually applied is what gets stored and saved.
    /// Example: "Custom:Gone" with no subkey makes LoadCustomTheme return null, so Blue is applied,
    /// "Blue" is saved when `save` is true, and the combo is moved to Blue.
    /// </summary>
    private void ApplyThemeTag(string tag, bool save)
    {
        ThemePalette? palette = null;
        string appliedTag = tag;
        if (BuiltInThemes.TryGetValue(tag, out var builtIn))
            palette = builtIn.Clone();
        else if (tag.StartsWith("Custom:", StringComparison.OrdinalIgnoreCase))
            palette = LoadCustomTheme(tag.Substring(7));

        if (palette is null)
        {
            appliedTag = "Blue";
            palette = BuiltInThemes["Blue"].Clone();
        }

        _currentThemeTag = appliedTag;
        ApplyThemePalette(palette);
        if (save) SaveSetting("Theme", _currentThemeTag);
        // Only a fallback changes the tag, and the combo is then reselected so the UI does not
        // keep showing a theme that was not applied. The comparison ignores case, so a change of
        // case alone does not trigger a reselect.
        if (!string.Equals(tag, appliedTag, StringComparison.OrdinalIgnoreCase))
        {
            _applyingThemeSelection = true;
            SelectComboTag(ThemeCombo, appliedTag);
            _applyingThemeSelection = false;
        }
        UpdateThemeDeleteButtonState();
    }

    private readonly HardwareServiceClient _hardwareClient = new();
    /// <summary>
    /// All four series share the same fixed capacity of 172800.
    /// </summary>
    private readonly SampleHistory _cpuHistory = new(172800);
    private readonly SampleHistory _gpuHistory = new(172800);
    private readonly SampleHistory _ramHistory = new(172800);
    private readonly SampleHistory _networkHistory = new(172800);
    private int _activityRangeSeconds = 60;
    private readonly ObservableCollection<ProcessRow> _processRows = new();
    private readonly Dictionary<int, TimeSpan> _previousProcessCpu = new();
    private DateTime _previousProcessSample = DateTime.UtcNow;
    private string _processSortColumn = "Cpu";
    private bool _processSortDescending = true;
    private readonly HashSet<int> _checkedProcessIds = new();
    private string _language = "en-GB";
    private bool _loadingLanguage = true;
    private string _lastDisplayMode = "Normal";
    private DateTime _networkPreviousSample = DateTime.UtcNow;
    private readonly Queue<double> _networkDownloadHistory = new();
    private readonly Queue<double> _networkUploadHistory = new();
    private DateTime _lastCpuAlertAt = DateTime.MinValue;
    private DateTime _lastGpuAlertAt = DateTime.MinValue;
    private DateTime _lastRamAlertAt = DateTime.MinValue;
    private readonly List<AppNotification> _notifications = new();
    private string _activeProfile = "Default Profile";
    private string _closeBehaviour = "Exit";
    private string _currentThemeTag = "Blue";
    private ThemePalette _currentThemePalette = BuiltInThemes["Blue"].Clone();
    private double _compactLeft = double.NaN;
    private double _compactTop = double.NaN;
    private double _overlayLeft = double.NaN;
    private double _overlayTop = double.NaN;
    private DateTime _usersLastRefreshUtc = DateTime.MinValue;
    private string _fallbackRamMemoryType = string.Empty;
    private DateTime _lastSystemInfoRefreshUtc = DateTime.MinValue;
    private DateTime _lastHardwareSummaryRefreshUtc = DateTime.MinValue;
    private DateTime _lastSystemDriveRefreshUtc = DateTime.MinValue;
    /// <summary>
    /// Field initialisers run before the constructor body, so total memory is read and rounded once
    /// for the lifetime of the window.
    /// </summary>
    private readonly double _totalPhysicalMemoryGb = RoundRamCapacity(GetTotalPhysicalMemoryGb());
    /// <summary>
    /// Latency starts at -1 and the timestamps start at DateTime.MinValue until the first real
    /// sample or refresh replaces them.
    /// </summary>
    private long _networkLatencyMs = -1;
    private DateTime _networkLatencyAtUtc = DateTime.MinValue;
    private string _compactHotkeyDisplay = "";
    private string _overlayHotkeyDisplay = "";
    private string _overlaySize = "Normal";
    private string _startupDisplayMode = "Normal";
    private string _fpsStatus = "PresentMon helper not found";
    private DateTime _fpsLastSampleAtUtc = DateTime.MinValue;
    /// <summary>
    /// A dedicated lock object; the FPS sample queues and process names beside it are both keyed by
    /// process ID.
    /// </summary>
    private readonly object _fpsLock = new();
    private readonly Dictionary<int, Queue<FpsSample>> _fpsSamplesByPid = new();
    private readonly Dictionary<int, string> _fpsProcessNames = new();
    private bool _loadingSettings = true;

    /// <summary>
    /// InitializeComponent must come first because every named control used below is created there.
    /// Timers are created here but only started in Loaded, after settings and the profile name have
    /// been read.
    /// </summary>
    public MainWindow()
    {
        InitializeComponent();
        try
        {
            // The icon is written out once per process, since the path is kept if already set. Any
            // failure is swallowed and the window keeps its default icon.
            _helmetIconPath ??= WriteHelmetIconToTemp();
            if (File.Exists(_helmetIconPath)) Icon = BitmapFrame.Create(new Uri(_helmetIconPath, UriKind.Absolute));
        }
        catch { }
        // Custom theme items are added before InitialiseComboBoxes. They already carry the click
        // handler, and InitialiseComboBoxes removes it before adding it, so they end up with a
        // single subscription.
        ReloadCustomThemeItems();
        InitialiseComboBoxes();
        LoadLanguage();
        ProcessList.ItemsSource = _processRows;
        // Filtering and sorting act on the default collection view, so ProcessList sees the
        // filtered, sorted rows while _processRows keeps every row.
        _processView = CollectionViewSource.GetDefaultView(_processRows);
        _processView.Filter = ProcessFilter;
        ApplyProcessSort();
        // DispatcherTimer ticks run on the UI thread, so the refresh can touch controls directly.
        _sensorTimer = new() { Interval = TimeSpan.FromSeconds(1) };
        _sensorTimer.Tick += (_, _) => RefreshSensorsAndNetwork();
        // The process refresh is skipped while the window is hidden, minimised or the processes
        // section is not visible. DispatcherTimer does not wait for an async handler, so a tick
        // can start while an earlier refresh is still awaiting.
        _processTimer = new() { Interval = TimeSpan.FromMilliseconds(1500) };
        _processTimer.Tick += async (_, _) =>
        {
            if (IsVisible && WindowState != WindowState.Minimized && ProcessesSection.Visibility == Visibility.Visible)
                await RefreshProcessesAsync();
        };
        LoadAppSettings();
        LoadActiveProfileName();

        // On first load this runs in order: greeting, notifications, dashboard navigation,
        // starting both timers, and one awaited sensor refresh. It then runs the RAM probe, FPS
        // status and tray setup, and starts the update check without awaiting it. Last it picks
        // the display mode: "Remember" reuses _lastDisplayMode, and any other setting is used as
        // is. A case-insensitive "--minimized" argument forces a minimised start.
        Loaded += async (_, _) => { UpdateGreeting(); LoadNotifications(); SetActiveNavigation(DashboardButton); _sensorTimer.Start(); _processTimer.Start(); await RefreshSensorsAsync(); ProbeConfiguredRamClockAsync(); UpdateFpsSupportStatus(); UpdateTrayIconAvailability(); _ = CheckForUpdatesAsync(); string display = string.Equals(_startupDisplayMode, "Remember", StringComparison.OrdinalIgnoreCase) ? _lastDisplayMode : _startupDisplayMode; bool minimizedArg = Environment.GetCommandLineArgs().Any(a => string.Equals(a, "--minimized", StringComparison.OrdinalIgnoreCase));
            // Compact and overlay windows open through BeginInvoke at Background priority, so they
            // open only after this handler returns and pending higher-priority dispatcher work has
            // run.
            if (string.Equals(display, "Compact", StringComparison.OrdinalIgnoreCase))
                Dispatcher.BeginInvoke(new Action(OpenCompactMode), DispatcherPriority.Background);
            else if (string.Equals(display, "Overlay", StringComparison.OrdinalIgnoreCase))
                Dispatcher.BeginInvoke(new Action(OpenOverlayMode), DispatcherPriority.Background);
            else
            {
                // Only the normal path records its mode here; the compact and overlay openers are
                // left to record their own.
                SetLastDisplayMode("Normal");
                // The `else` binds to the inner `if`. When a minimised start is requested, the
                // window hides to the tray if that option is checked and otherwise minimises to
                // the taskbar.
                if (StartMinimizedCheck.IsChecked == true || minimizedArg)
                    if (MinimizeToTrayCheck.IsChecked == true) HideToTray(); else WindowState = WindowState.Minimized;
            }
        };
        // The window handle first exists at SourceInitialized, so this is the earliest point to
        // hook window messages and register hotkeys. Registration failures are not shown to the
        // user at startup.
        SourceInitialized += (_, _) =>
        {
            if (PresentationSource.FromVisual(this) is HwndSource source) { source.AddHook(WindowMessageHook); RegisterConfiguredHotkeys(showErrors: false); }
        };
        // At logoff or shutdown the Closing handler must not cancel, even when close behaviour is
        // "Tray".
        Application.Current.SessionEnding += (_, _) => _allowClose = true;
        StateChanged += OnStateChanged;

        // With "Tray" behaviour, closing becomes hide-to-tray unless _allowClose has been set; any
        // other value lets the close go ahead.
        Closing += (_, e) =>
        {
            if (_allowClose) return;
            if (string.Equals(_closeBehaviour, "Tray", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                HideToTray();
            }
        };
        Closed += (_, _) =>
        {
            // The flag is raised only while the companion windows close and is cleared in finally,
            // even if one Close throws.
            _closingCompanionWindows = true;
            try { _compactWindow?.Close(); _overlayWindow?.Close(); } catch { } finally { _closingCompanionWindows = false; }
            // The active profile is saved on exit unless it is one of the three preset names.
            if (_activeProfile is not ("Default Profile" or "Balanced" or "Performance")) SaveProfile(_activeProfile);
            _sensorTimer.Stop();
            _processTimer.Stop();
            StopFpsMonitor(stopHelper: true);
            UnregisterConfiguredHotkeys();
            RemoveTrayIcon();
            _hardwareClient.DisposeAsync();
        };
    }

    /// <summary>
    /// A null result means nothing to show. IsLoaded is checked after the await because the window
    /// may have closed meanwhile; the update dialog is modal and owned by this window.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        var update = await UpdateChecker.CheckAsync();
        if (update is null || !IsLoaded) return;
        new UpdateWindow(update) { Owner = this }.ShowDialog();
    }

    /// <summary>
    /// PolishUiExpanded is searched first, then PolishStaticUi. On a miss `polish` is set to an
    /// empty string and the result is false.
    /// </summary>
    private static bool TryGetPolishLiteral(string english, out string polish)
    {
        if (PolishUiExpanded.TryGetValue(english, out polish!) || PolishStaticUi.TryGetValue(english, out polish!)) return true;
        polish = string.Empty;
        return false;
    }

    /// <summary>
    /// Text that is already a known English key comes back unchanged. Otherwise the Polish values
    /// are scanned for an exact ordinal match and its English key is returned, so "Zresetuj" gives
    /// "Reset". Text found in neither direction, such as a custom theme name, is returned as is.
    /// </summary>
    private static string CanonicalEnglishLiteral(string text)
    {
        if (TryGetPolishLiteral(text, out _)) return text;
        foreach (var row in PolishUiExpanded)
            if (string.Equals(text, row.Value, StringComparison.Ordinal))
                return row.Key;
        foreach (var row in PolishStaticUi)
            if (string.Equals(text, row.Value, StringComparison.Ordinal))
                return row.Key;
        return text;
    }

    /// <summary>
    /// Returns Polish only when the language is exactly "pl-PL" and a mapping exists; otherwise the
    /// English text is returned.
    /// </summary>
    private string LocalizeLiteral(string english)
    {
        return _language == "pl-PL" && TryGetPolishLiteral(english, out var polish) ? polish : english;
    }

    /// <summary>
    /// Tooltip version of the same round trip: an English key returns itself, a known Polish value
    /// returns its English key, and anything else returns unchanged.
    /// </summary>
    private static string CanonicalEnglishToolTip(string text)
    {
        if (PolishToolTips.ContainsKey(text)) return text;
        foreach (var row in PolishToolTips)
            if (string.Equals(text, row.Value, StringComparison.Ordinal)) return row.Key;
        return text;
    }

    /// <summary>
    /// An iterator, so each call walks the same ten combos afresh. These are the combos whose items
    /// get the custom click handling, display syncing and localisation.
    /// </summary>
    private IEnumerable<ComboBox> LocalizableComboBoxes()
    {
        yield return PollingIntervalCombo;
        yield return LanguageCombo;
        yield return ThemeCombo;
        yield return CloseBehaviourCombo;
        yield return TemperatureUnitCombo;
        yield return DataRateUnitCombo;
        yield return OverlaySizeCombo;
        yield return StartupDisplayModeCombo;
        yield return ProcessThresholdCombo;
        yield return ActivityRangeCombo;
    }

    /// <summary>
    /// The handler is removed before it is added so that an item which already has it still ends up
    /// with one subscription. The selected text is synced at once and again on Loaded and on every
    /// drop-down open, because the template part may not exist yet when this first runs.
    /// </summary>
    private void InitialiseComboBoxes()
    {
        foreach (var combo in LocalizableComboBoxes())
        {
            foreach (var item in combo.Items.OfType<ComboBoxItem>())
            {
                item.PreviewMouseLeftButtonUp -= SysComboItem_PreviewMouseLeftButtonUp;
                item.PreviewMouseLeftButtonUp += SysComboItem_PreviewMouseLeftButtonUp;
            }
            combo.Loaded += (_, _) => SyncComboDisplay(combo);
            combo.DropDownOpened += (_, _) => SyncComboDisplay(combo);
            SyncComboDisplay(combo);
        }
    }

    /// <summary>
    /// A linear search over the ten combos; an item belonging to none of them gives null.
    /// </summary>
    private ComboBox? FindOwningCombo(ComboBoxItem item) =>
        LocalizableComboBoxes().FirstOrDefault(combo => combo.Items.Contains(item));

    /// <summary>
    /// Commits the selection on mouse-up, writes its text, closes the drop-down and marks the event
    /// handled, so the ComboBox's own click handling does not run. Disabled items and items from
    /// other combos are ignored.
    /// </summary>
    private void SysComboItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not ComboBoxItem item) return;
        var combo = FindOwningCombo(item);
        if (combo is null || !item.IsEnabled) return;
        combo.SelectedItem = item;
        SyncComboDisplay(combo);
        combo.IsDropDownOpen = false;
        e.Handled = true;
    }

    /// <summary>
    /// ApplyTemplate makes sure the template's parts exist before FindName looks for them. The
    /// template's "SelectedText" block gets the selected item's content, and a combo with no
    /// selection is left as it is.
    /// </summary>
    private void SyncComboDisplay(ComboBox combo)
    {
        if (combo.SelectedItem is not ComboBoxItem selected) return;
        combo.ApplyTemplate();
        if (combo.Template.FindName("SelectedText", combo) is TextBlock text)
            text.Text = selected.Content?.ToString() ?? string.Empty;
    }

    private void SyncAllComboDisplays()
    {
        foreach (var combo in LocalizableComboBoxes()) SyncComboDisplay(combo);
    }

    /// <summary>
    /// Each string item is first mapped back to English, so switching language either way works.
    /// Example: "Mały" becomes "Small", which is shown as "Mały" in Polish and "Small" otherwise.
    /// Items with no mapping, such as custom theme names, are left alone. The display is resynced
    /// because the selected item's text may have changed.
    /// </summary>
    private void ApplyComboLocalization(ComboBox combo)
    {
        foreach (var item in combo.Items.OfType<ComboBoxItem>())
        {
            if (item.Content is not string rawText) continue;
            var canonical = CanonicalEnglishLiteral(rawText);
            if (TryGetPolishLiteral(canonical, out _))
                item.Content = LocalizeLiteral(canonical);
        }
        SyncComboDisplay(combo);
    }

    /// <summary>
    /// Walks the logical tree depth-first, translating each node before its children. Parts created
    /// by templates are not in the logical tree, which is why combo text is handled separately.
    /// That pass runs once, from the top-level call on the window, after the whole tree is done.
    /// </summary>
    private void ApplyStaticTranslations(DependencyObject root)
    {
        ApplyTranslationToNode(root);
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            ApplyStaticTranslations(child);
        if (ReferenceEquals(root, this))
            foreach (var combo in LocalizableComboBoxes()) ApplyComboLocalization(combo);
    }
}
