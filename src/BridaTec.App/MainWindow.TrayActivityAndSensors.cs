/*
 * Shows a Windows notification-area icon with a themed context menu, handles the window messages
 * it relies on, and runs the sensor refresh that feeds the activity graphs. EnsureTrayIcon and
 * RemoveTrayIcon share _trayIconAdded, _trayIconHandle, _trayIconHandleOwned and _trayMenu, and
 * UpdateTrayIconAvailability decides which of the two to call. The shell reports tray mouse events
 * as WM_TRAY messages, and WindowMessageHook turns them, along with the two companion hotkeys,
 * into calls on the UI dispatcher. RefreshSensorsAsync fetches one snapshot, appends a point to
 * each history list through CaptureBackgroundTelemetry, and redraws the dashboard only while the
 * window can be seen. The activity graphs show a number of points derived from the selected range
 * and the sensor timer interval, so changing either one redraws them.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using BridaTec.Core;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using Brush = System.Windows.Media.Brush;
using BrushConverter = System.Windows.Media.BrushConverter;
using UserControl = System.Windows.Controls.UserControl;
using DragEventArgs = System.Windows.DragEventArgs;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using Path = System.Windows.Shapes.Path;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;

namespace BridaTec.App;

public partial class MainWindow
{
    /// <summary>
    /// Does nothing once the icon is added. It also returns quietly while the window has no native
    /// handle, so a later call can add the icon once the handle exists.
    /// </summary>
    private void EnsureTrayIcon()
    {
        if (_trayIconAdded)
        {
            return;
        }

        var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        if (hwnd == IntPtr.Zero)
        {
            return;
        }

        // The icon file is written at most once per window and the path is reused afterwards. If
        // the file cannot be loaded, the stock application icon is used instead.
        _helmetIconPath ??= WriteHelmetIconToTemp();
        var iconHandle = LoadImage(IntPtr.Zero, _helmetIconPath, IMAGE_ICON, 0, 0, 0x50);
        // Only a handle loaded from the file counts as owned. The failure path below and
        // RemoveTrayIcon destroy only that handle and leave the fallback stock icon alone.
        _trayIconHandleOwned = iconHandle != IntPtr.Zero;
        if (iconHandle == IntPtr.Zero)
        {
            iconHandle = LoadIcon(IntPtr.Zero, new IntPtr(IDI_APPLICATION));
        }
        _trayIconHandle = iconHandle;

        // hWnd and uID 1 together identify this icon to the shell, and RemoveTrayIcon must send
        // the same pair. uCallbackMessage makes the shell post mouse activity as WM_TRAY, which
        // WindowMessageHook reads.
        var data = new NOTIFYICONDATA
        {
            cbSize = (uint)Marshal.SizeOf<NOTIFYICONDATA>(),
            hWnd = hwnd,
            uID = 1,
            uFlags = NIF_MESSAGE | NIF_ICON | NIF_TIP,
            uCallbackMessage = WM_TRAY,
            hIcon = iconHandle,
            szTip = "BridaTec"
        };

        // When the add fails, the owned icon handle is released at once. _trayIconAdded stays
        // false, so the next call tries again from the start.
        _trayIconAdded = Shell_NotifyIcon(NIM_ADD, ref data);
        if (!_trayIconAdded && _trayIconHandleOwned && _trayIconHandle != IntPtr.Zero)
        {
            DestroyIcon(_trayIconHandle);
            _trayIconHandle = IntPtr.Zero;
            _trayIconHandleOwned = false;
        }

        // The menu is rebuilt each time the icon is added, so its labels follow the current
        // _language and theme brushes.
        BuildTrayMenu();
    }

    private void UpdateTrayIconAvailability()
    {
        // Any one condition is enough to show the icon: close behaviour "Tray" (case-insensitive),
        // minimize-to-tray checked, a visible compact or overlay window, or a hidden main window.
        // For example, a hidden main window with no companions open still gets the icon, so the
        // app stays reachable.
        var shouldShowTray = string.Equals(_closeBehaviour, "Tray", StringComparison.OrdinalIgnoreCase)
            || MinimizeToTrayCheck?.IsChecked == true
            || (_compactWindow?.IsVisible ?? false)
            || (_overlayWindow?.IsVisible ?? false)
            || !IsVisible;

        if (shouldShowTray)
        {
            EnsureTrayIcon();
        }
        else
        {
            // When no icon was added, this call only clears the menu and the icon handle state.
            RemoveTrayIcon();
        }
    }

    /// <summary>
    /// Writes the embedded icon bytes to a BridaTec folder under the temp path. The file is
    /// rewritten only when it is missing or differs byte for byte. I/O errors inside the try are
    /// ignored and the path is returned anyway, which leaves LoadImage to fail and EnsureTrayIcon
    /// to fall back to the stock icon.
    /// </summary>
    private string WriteHelmetIconToTemp()
    {
        var directory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BridaTec");
        Directory.CreateDirectory(directory);
        var iconPath = System.IO.Path.Combine(directory, "BridaTecHelmet.ico");
        try
        {
            if (!File.Exists(iconPath) || !File.ReadAllBytes(iconPath).AsSpan().SequenceEqual(HelmetIconBytes))
            {
                File.WriteAllBytes(iconPath, HelmetIconBytes);
            }
        }
        catch
        {
        }

        return iconPath;
    }

    private void BuildTrayMenu()
    {
        // Closes a menu from an earlier build before _trayMenu is replaced, so the old popup does
        // not stay open with nothing referencing it.
        _trayMenu?.SetCurrentValue(ContextMenu.IsOpenProperty, false);

        var menuBackground = ThemeBrush("PopupBackground");
        var menuHover = ThemeBrush("HoverBackground");
        var menuBorder = ThemeBrush("PanelBorder");
        _trayMenu = new ContextMenu
        {
            Background = menuBackground,
            BorderBrush = menuBorder,
            BorderThickness = new Thickness(1),
            Foreground = ThemeBrush("TextPrimary"),
            Padding = new Thickness(0),
            MinWidth = 200,
            HasDropShadow = true
        };

        // Replaces the default ContextMenu chrome with a rounded Border around a StackPanel.
        // IsItemsHost makes the menu's items render inside that panel.
        var menuPanelFactory = new FrameworkElementFactory(typeof(Border));
        menuPanelFactory.SetValue(Border.BackgroundProperty, menuBackground);
        menuPanelFactory.SetValue(Border.BorderBrushProperty, menuBorder);
        menuPanelFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        menuPanelFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(7));
        menuPanelFactory.SetValue(Border.PaddingProperty, new Thickness(5));
        var menuItemsHostFactory = new FrameworkElementFactory(typeof(StackPanel));
        menuItemsHostFactory.SetValue(Panel.IsItemsHostProperty, true);
        menuPanelFactory.AppendChild(menuItemsHostFactory);
        _trayMenu.Template = new ControlTemplate(typeof(ContextMenu))
        {
            VisualTree = menuPanelFactory
        };

        var itemStyle = new Style(typeof(MenuItem));
        itemStyle.Setters.Add(new Setter(Control.ForegroundProperty, ThemeBrush("TextPrimary")));
        itemStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
        itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(13, 9, 18, 9)));
        itemStyle.Setters.Add(new Setter(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand));

        // The item template's Border is named ItemBorder so the hover trigger below can target it.
        // Background and Padding come through TemplateBinding, so the style setters above reach
        // it.
        var factory = new FrameworkElementFactory(typeof(Border));
        factory.Name = "ItemBorder";
        factory.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        factory.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
        factory.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));

        var contentFactory = new FrameworkElementFactory(typeof(ContentPresenter));
        contentFactory.SetValue(ContentPresenter.ContentSourceProperty, "Header");
        contentFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        contentFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        contentFactory.SetValue(TextBlock.ForegroundProperty, ThemeBrush("TextPrimary"));
        factory.AppendChild(contentFactory);

        var template = new ControlTemplate(typeof(MenuItem))
        {
            VisualTree = factory
        };

        // IsHighlighted turns true when an item is hovered or focused from the keyboard. It swaps
        // the item's background to the theme's HoverBackground brush.
        var hoverTrigger = new Trigger
        {
            Property = MenuItem.IsHighlightedProperty,
            Value = true
        };
        hoverTrigger.Setters.Add(new Setter(Border.BackgroundProperty, menuHover, "ItemBorder"));
        template.Triggers.Add(hoverTrigger);

        itemStyle.Setters.Add(new Setter(Control.TemplateProperty, template));

        // Separators are drawn as a 1-pixel border line inset 8 units on each side.
        var separatorStyle = new Style(typeof(Separator));
        var separatorLineFactory = new FrameworkElementFactory(typeof(Border));
        separatorLineFactory.SetValue(HeightProperty, 1.0);
        separatorLineFactory.SetValue(Border.BackgroundProperty, menuBorder);
        separatorLineFactory.SetValue(MarginProperty, new Thickness(8, 5, 8, 5));
        separatorStyle.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(Separator))
        {
            VisualTree = separatorLineFactory
        }));

        // Every entry gets the shared item style and no icon. The handler is attached to Click.
        MenuItem CreateItem(string header, RoutedEventHandler handler)
        {
            var menuItem = new MenuItem
            {
                Header = header,
                Style = itemStyle,
                Icon = null
            };
            menuItem.Click += handler;
            return menuItem;
        }

        // Polish labels are used only when _language is exactly "pl-PL". Any other value gets
        // English.
        _trayMenu.Items.Add(CreateItem(_language == "pl-PL" ? "Otwórz BridaTec" : "Open BridaTec", (_, _) =>
        {
            RestoreFromTray();
        }));

        _trayMenu.Items.Add(CreateItem(_language == "pl-PL" ? "Panel główny" : "Dashboard", (_, _) =>
        {
            RestoreFromTray();
            NavigateToSection("Dashboard");
        }));

        _trayMenu.Items.Add(new Separator { Style = separatorStyle });

        _trayMenu.Items.Add(CreateItem(_language == "pl-PL" ? "Tryb kompaktowy" : "Compact mode", (_, _) =>
        {
            OpenCompactMode();
        }));

        _trayMenu.Items.Add(CreateItem(_language == "pl-PL" ? "Tryb nakładki" : "Overlay mode", (_, _) =>
        {
            OpenOverlayMode();
        }));

        // The click-through entry is decided when the menu is built and appears only if the
        // overlay is visible then. Its label names the action the click will take, which is the
        // opposite of the checkbox's current state.
        if (_overlayWindow?.IsVisible == true)
        {
            var clickThroughCheck = OverlayClickThroughCheck;
            if (clickThroughCheck is not null)
            {
                var item = CreateItem(clickThroughCheck.IsChecked == true
                    ? (_language == "pl-PL" ? "Wyłącz przepuszczanie kliknięć" : "Disable overlay click-through")
                    : (_language == "pl-PL" ? "Włącz przepuszczanie kliknięć" : "Enable overlay click-through"),
                    (_, _) =>
                    {
                        // Flips the overlay checkbox and then calls the same settings handler with
                        // the checkbox as sender. The tray path therefore goes through the same
                        // code as the settings page.
                        clickThroughCheck.IsChecked = !clickThroughCheck.IsChecked;
                        DisplayModeSetting_Click(clickThroughCheck, new RoutedEventArgs());
                    });
                _trayMenu.Items.Add(item);
            }
        }
        _trayMenu.Items.Add(new Separator { Style = separatorStyle });

        _trayMenu.Items.Add(CreateItem(_language == "pl-PL" ? "Zakończ BridaTec" : "Exit BridaTec", (_, _) =>
        {
            // _allowClose is set before Close() runs. The companion windows and the tray icon are
            // torn down first, so the icon does not linger in the notification area after the
            // explicit Shutdown.
            _allowClose = true;
            CloseCompanionWindows();
            RemoveTrayIcon();
            Close();
            System.Windows.Application.Current.Shutdown();
        }));
    }

    private void RemoveTrayIcon()
    {
        if (_trayIconAdded)
        {
            // NIM_DELETE needs only the hWnd and uID that were used for NIM_ADD.
            var data = new NOTIFYICONDATA
            {
                cbSize = (uint)Marshal.SizeOf<NOTIFYICONDATA>(),
                hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle,
                uID = 1
            };
            Shell_NotifyIcon(NIM_DELETE, ref data);
            _trayIconAdded = false;
        }

        _trayMenu?.SetCurrentValue(ContextMenu.IsOpenProperty, false);
        _trayMenu = null;

        // The fields are reset even when no handle was owned, so a later EnsureTrayIcon starts
        // from a clean state.
        if (_trayIconHandleOwned && _trayIconHandle != IntPtr.Zero)
        {
            DestroyIcon(_trayIconHandle);
        }
        _trayIconHandle = IntPtr.Zero;
        _trayIconHandleOwned = false;
    }

    /// <summary>
    /// Native message hook. It handles the compact and overlay hotkeys and tray mouse callbacks,
    /// and returns zero for every message.
    /// </summary>
    private IntPtr WindowMessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_HOTKEY)
        {
            var id = wParam.ToInt32();
            if (id == CompactHotkeyId || id == OverlayHotkeyId)
            {
                handled = true;
                // The toggle is queued with BeginInvoke, so it runs after the hook returns rather
                // than during native message processing. Other hotkey ids are left unhandled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ToggleCompanionFromHotkey(id == CompactHotkeyId);
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }

            return IntPtr.Zero;
        }

        if (msg != WM_TRAY)
        {
            return IntPtr.Zero;
        }

        // For WM_TRAY, lParam carries the mouse message the shell saw on the icon.
        var mouseMessage = lParam.ToInt32();
        if (mouseMessage == WM_LBUTTONDBLCLK)
        {
            RestoreFromTray();
            handled = true;
        }
        else if (mouseMessage == WM_RBUTTONUP)
        {
            // Bringing the window to the foreground before opening the menu is the usual Win32
            // step that lets a tray menu close when the user clicks elsewhere.
            SetForegroundWindow(hwnd);
            if (_trayMenu is null)
            {
                // The menu is rebuilt on demand when RemoveTrayIcon has cleared it.
                BuildTrayMenu();
            }

            if (_trayMenu is not null)
            {
                _trayMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                _trayMenu.IsOpen = true;
            }

            handled = true;
        }

        return IntPtr.Zero;
    }

    private static IntPtr GetWindowLongPtrCompat(IntPtr hWnd, int nIndex)
    {
        // Picks the 64-bit or 32-bit entry point by pointer size, so the same call works in both
        // process types.
        return IntPtr.Size == 8 ? GetWindowLongPtr64(hWnd, nIndex) : GetWindowLongPtr32(hWnd, nIndex);
    }

    private static IntPtr SetWindowLongPtrCompat(IntPtr hWnd, int nIndex, IntPtr value)
    {
        return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, nIndex, value) : SetWindowLongPtr32(hWnd, nIndex, value);
    }

    /// <summary>
    /// Opens a modal 500 by 300 window with a title, a close button and a short text about the
    /// polling interval.
    /// </summary>
    private void MonitoringIntervalInfo_Click(object sender, RoutedEventArgs e)
    {
        var window = CreateToolWindow(_language == "pl-PL" ? "Interwał monitorowania" : "Monitoring interval", 500, 300);
        var root = new StackPanel { Margin = new Thickness(24) };
        var titleGrid = new Grid();
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition());
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        titleGrid.Children.Add(new TextBlock
        {
            Text = _language == "pl-PL" ? "Interwał monitorowania" : "Monitoring interval",
            FontSize = 22,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("TextPrimary")
        });
        var close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();
        Grid.SetColumn(close, 1);
        titleGrid.Children.Add(close);
        root.Children.Add(titleGrid);
        root.Children.Add(new TextBlock
        {
            Text = _language == "pl-PL"
                ? "Określa, jak często BridaTec pobiera nowe dane z czujników sprzętowych. Niższa wartość daje szybsze odświeżanie, ale może nieznacznie zwiększyć użycie procesora. Dla normalnego użytkowania zalecana jest 1 sekunda."
                : "Controls how often BridaTec requests fresh hardware sensor values. A lower value makes readings react faster but can use slightly more CPU. For normal use, 1 second is recommended.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = ThemeBrush("TextSecondary"),
            FontSize = 13,
            LineHeight = 21,
            Margin = new Thickness(0, 20, 0, 0)
        });
        window.Content = root;
        window.ShowDialog();
    }

    /// <summary>
    /// Opens a modal 520 by 320 window explaining the performance summary. Like the interval help,
    /// it shows only static text.
    /// </summary>
    private void PerformanceSummaryInfo_Click(object sender, RoutedEventArgs e)
    {
        var polish = _language == "pl-PL";
        var window = CreateToolWindow(polish ? "Podsumowanie wydajności" : "Performance summary", 520, 320);
        var root = new StackPanel { Margin = new Thickness(24) };
        var titleGrid = new Grid();
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition());
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        titleGrid.Children.Add(new TextBlock
        {
            Text = polish ? "Podsumowanie wydajności" : "Performance summary",
            FontSize = 22,
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("TextPrimary")
        });
        var close = MakePopupCloseButton();
        close.Click += (_, _) => window.Close();
        Grid.SetColumn(close, 1);
        titleGrid.Children.Add(close);
        root.Children.Add(titleGrid);
        root.Children.Add(new TextBlock
        {
            Text = polish
                ? "Pokazuje bieżącą temperaturę CPU i GPU oraz ilość używanej pamięci RAM. Dane pochodzą z tej samej pętli monitorowania co reszta BridaTec, więc ten panel nie uruchamia dodatkowego odpytywania sprzętu."
                : "Shows the current CPU and GPU temperatures and the amount of RAM in use. These values use the same monitoring loop as the rest of BridaTec, so this panel does not add another hardware polling loop.",
            TextWrapping = TextWrapping.Wrap,
            Foreground = ThemeBrush("TextSecondary"),
            FontSize = 13,
            LineHeight = 21,
            Margin = new Thickness(0, 20, 0, 0)
        });
        window.Content = root;
        window.ShowDialog();
    }

    /// <summary>
    /// Each graph path is looked up by name and skipped if missing. Its visibility follows its
    /// toggle, and the network scale label follows the network path.
    /// </summary>
    private void ActivitySeriesToggle_Changed(object sender, RoutedEventArgs e)
    {
        if (FindName("CpuActivityPath") is Path cpuPath)
        {
            cpuPath.Visibility = CpuActivityToggle?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        if (FindName("GpuActivityPath") is Path gpuPath)
        {
            gpuPath.Visibility = GpuActivityToggle?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        if (FindName("RamActivityPath") is Path ramPath)
        {
            ramPath.Visibility = RamActivityToggle?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }
        if (FindName("NetworkActivityPath") is Path networkPath)
        {
            networkPath.Visibility = NetworkActivityToggle?.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            if (FindName("NetworkScaleText") is TextBlock scale)
            {
                scale.Visibility = networkPath.Visibility;
            }
        }

        // During settings load the visibility still updates, but nothing is saved, so restoring
        // settings does not write them back.
        if (_loadingSettings)
        {
            return;
        }

        // Only the setting that belongs to the toggle that raised the event is saved.
        if (sender == CpuActivityToggle)
        {
            SaveSetting("ActivityCpuVisible", CpuActivityToggle?.IsChecked == true);
        }
        else if (sender == GpuActivityToggle)
        {
            SaveSetting("ActivityGpuVisible", GpuActivityToggle?.IsChecked == true);
        }
        else if (sender == RamActivityToggle)
        {
            SaveSetting("ActivityRamVisible", RamActivityToggle?.IsChecked == true);
        }
        else if (sender == NetworkActivityToggle)
        {
            SaveSetting("ActivityNetworkVisible", NetworkActivityToggle?.IsChecked == true);
        }
    }

    /// <summary>
    /// The range is stored even when no combo item has a matching Tag. In that case the combo
    /// selection stays as it was, but the graphs still use the new range.
    /// </summary>
    private void SelectActivityRange(int seconds, bool save)
    {
        _activityRangeSeconds = seconds;
        foreach (var item in ActivityRangeCombo.Items.OfType<ComboBoxItem>())
        {
            if (int.TryParse(item.Tag?.ToString(), out var itemSeconds) && itemSeconds == seconds)
            {
                ActivityRangeCombo.SelectedItem = item;
                SyncComboDisplay(ActivityRangeCombo);
                break;
            }
        }

        if (save)
        {
            SaveSetting("ActivityRangeSeconds", seconds.ToString(CultureInfo.InvariantCulture));
        }

        RefreshActivityGraphRange();
    }

    private void ActivityRangeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is not ComboBox combo || combo.SelectedItem is not ComboBoxItem item || !int.TryParse(item.Tag?.ToString(), out var seconds))
        {
            return;
        }

        _activityRangeSeconds = seconds;
        SyncComboDisplay(combo);
        if (!_loadingSettings)
        {
            SaveSetting("ActivityRangeSeconds", seconds.ToString(CultureInfo.InvariantCulture));
        }

        RefreshActivityGraphRange();
    }

    /// <summary>
    /// Returns how many points fill the selected range: ceil(range / interval), never below 2. For
    /// example, 60 s at 0.5 s gives 120, and 1 s at 2 s gives ceil(0.5) = 1, raised to 2. A missing
    /// timer or a non-positive interval counts as 1 second.
    /// </summary>
    private int GetActivitySampleCount()
    {
        var intervalSeconds = _sensorTimer?.Interval.TotalSeconds ?? 1;
        if (intervalSeconds <= 0)
        {
            intervalSeconds = 1;
        }

        return Math.Max(2, (int)Math.Ceiling(_activityRangeSeconds / intervalSeconds));
    }

    private void RefreshActivityGraphRange()
    {
        var sampleCount = GetActivitySampleCount();
        // CpuActivityPath is used as a readiness check. Once it resolves, the other three paths
        // are accessed directly.
        if (FindName("CpuActivityPath") is not Path cpuPath)
        {
            return;
        }

        cpuPath.Data = MakeActivityGraph(_cpuHistory, false, sampleCount);
        GpuActivityPath.Data = MakeActivityGraph(_gpuHistory, false, sampleCount);
        RamActivityPath.Data = MakeActivityGraph(_ramHistory, false, sampleCount);
        // Network history is passed with the flag set to true, unlike the three load series.
        NetworkActivityPath.Data = MakeActivityGraph(_networkHistory, true, sampleCount);
        UpdateActivityTimeLabels();
    }

    private void PollingIntervalCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selections made before the sensor timer exists are ignored. That includes the interval,
        // which is not saved in that case.
        if (_sensorTimer is null)
        {
            return;
        }

        if (sender is ComboBox interval
            && interval.SelectedItem is ComboBoxItem item
            && double.TryParse(item.Tag?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
        {
            SyncComboDisplay(interval);
            _sensorTimer.Interval = TimeSpan.FromSeconds(seconds);
            // Saved with invariant culture and at most three decimals, for example 0.25 becomes
            // "0.25" and 1.0 becomes "1". The graph is redrawn because the sample count depends on
            // the interval.
            SaveSetting("MonitoringInterval", seconds.ToString("0.###", CultureInfo.InvariantCulture));
            RefreshActivityGraphRange();
        }
    }

    private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // While the dropdown is closed, the wheel scrolls the enclosing ScrollViewer instead of
        // changing the selection. A positive Delta (wheel up) lowers the offset and scrolls the
        // page up.
        if (sender is ComboBox combo && !combo.IsDropDownOpen)
        {
            e.Handled = true;
            var scrollViewer = FindParentScrollViewer(combo);
            scrollViewer?.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
        }
    }

    /// <summary>
    /// Walks up the visual tree from the element itself and returns the first ScrollViewer found,
    /// or null.
    /// </summary>
    private static System.Windows.Controls.ScrollViewer? FindParentScrollViewer(System.Windows.DependencyObject child)
    {
        System.Windows.DependencyObject? parent = child;
        while (parent != null)
        {
            if (parent is System.Windows.Controls.ScrollViewer scrollViewer)
                return scrollViewer;
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
        }
        return null;
    }

    private async Task RefreshSensorsAsync()
    {
        // _refreshing makes a refresh that starts while another is still awaiting return at once,
        // so snapshots never overlap or add duplicate history points.
        if (_refreshing)
        {
            return;
        }

        _refreshing = true;
        try
        {
            var snapshot = await _hardwareClient.GetSnapshotAsync();
            // A null snapshot sets the waiting state and adds no history point for that tick.
            if (snapshot is null)
            {
                SetServiceState(false, LocalizeLiteral("Waiting for sensors"));
                return;
            }

            SetServiceState(true, LocalizeLiteral("Connected"));
            _latestSensorSnapshot = snapshot;
            // History and alerts are updated on every successful snapshot, even while the window
            // is hidden or minimized. Only the dashboard redraw waits for visibility.
            CaptureBackgroundTelemetry(snapshot);
            if (IsVisible && WindowState != WindowState.Minimized)
            {
                UpdateDashboard(snapshot, true);
            }
            EvaluateHardwareAlerts(snapshot);

            // System info refreshes at most once every 5 seconds, and only while its section is
            // shown in a visible, non-minimized window.
            if (FindName("SystemInfoSection") is ScrollViewer systemInfoSection
                && IsVisible
                && WindowState != WindowState.Minimized
                && systemInfoSection.Visibility == Visibility.Visible
                && (DateTime.UtcNow - _lastSystemInfoRefreshUtc) >= TimeSpan.FromSeconds(5))
            {
                RefreshSystemInfo();
            }
        }
        catch
        {
            // Any failure during fetch or update shows Disconnected. The finally block clears the
            // guard, so the next tick can try again.
            SetServiceState(false, LocalizeLiteral("Disconnected"));
        }
        finally
        {
            _refreshing = false;
        }
    }

    private void CaptureBackgroundTelemetry(SensorSnapshot snapshot)
    {
        var readings = snapshot.Readings;
        // Each metric tries more specific reading names first and then looser ones. The RAM chain
        // ends with a lookup by sensor name.
        var cpu = Find(readings, "cpu", "load", "total") ?? Find(readings, "cpu", "load", "cpu total") ?? Find(readings, "cpu", "load", null);
        var gpu = Find(readings, "gpu", "load", "core") ?? Find(readings, "gpu", "load", "gpu core") ?? Find(readings, "gpu", "load", null);
        var ram = Find(readings, "memory", "load", "memory") ?? Find(readings, "ram", "load", null) ?? FindBySensor(readings, "load", "memory");
        var networkDown = FindNetworkThroughput(readings, "download") ?? FindNetworkThroughput(readings, "received");
        var networkUp = FindNetworkThroughput(readings, "upload") ?? FindNetworkThroughput(readings, "sent");
        // A missing reading is recorded as 0, so all four history lists grow by one point per
        // snapshot and stay aligned.
        _cpuHistory.Add(Clamp(cpu?.Value ?? 0));
        _gpuHistory.Add(Clamp(gpu?.Value ?? 0));
        _ramHistory.Add(Clamp(ram?.Value ?? 0));
        // Download and upload are added together into one network value, floored at 0. Unlike the
        // load series, it is not passed through Clamp.
        _networkHistory.Add(Math.Max(0d, (networkDown?.Value ?? 0d) + (networkUp?.Value ?? 0d)));
        // Companion windows are refreshed from every captured snapshot, whether or not the main
        // dashboard was redrawn.
        UpdateCompanionModes(snapshot);
    }
}
