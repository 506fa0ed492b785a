/*
 * Builds and manages the two borderless companion windows that stand in for the main window. One
 * is a fixed 430x500 compact window with a 2x2 grid of metric cards. The other is an overlay sized
 * by the current preset, with four cards in one row. Opening either one first closes any existing
 * companion and records the display mode. It then hides the main window, makes sure the tray icon
 * exists, and pushes the latest sensor snapshot before showing. The controls that later updates
 * write into are gathered into a CompanionModeUi kept next to the window reference. All closing
 * paths meet in shared bookkeeping: persisting positions and refreshing the tray and FPS monitor
 * state.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using BridaTec.Core;

namespace BridaTec.App
{
    public partial class MainWindow
    {
        /// <summary>
        /// Builds the compact window entirely in code and swaps the main window out for it. Fields
        /// are assigned before HideMainForCompanion and the visibility updates run, so those calls
        /// can see this window.
        /// </summary>
        private void OpenCompactMode()
        {
            // Closing first keeps at most one companion alive at a time. It also captures the
            // position of the window being replaced before its fields are cleared.
            CloseCompanionWindows();
            SetLastDisplayMode("Compact");
            // Only the exact value "pl-PL" selects Polish labels; every other language value gets
            // English.
            var pl = _language == "pl-PL";
            // Width, MinWidth and MaxWidth are all 430 and every height is 500, so together with
            // NoResize the size cannot change. Style None plus a transparent background lets the
            // rounded shell and its shadow be the visible edge. Topmost is read from the checkbox
            // only once, here.
            var window = new Window
            {
                Width = 430,
                Height = 500,
                MinWidth = 430,
                MinHeight = 500,
                MaxWidth = 430,
                MaxHeight = 500,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                Topmost = CompactAlwaysOnTopCheck.IsChecked == true,
                ShowInTaskbar = true,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Title = "BridaTec Compact"
            };

            // A failure while assigning the icon is swallowed so it cannot stop the window from
            // opening.
            try
            {
                if (Icon != null)
                {
                    window.Icon = Icon;
                }
            }
            catch
            {
            }

            // Manual startup location means the Left/Top that are set here decide where the window
            // first appears.
            RestoreCompanionPosition(window, _compactLeft, _compactTop, false);

            var shell = new Border
            {
                CornerRadius = new CornerRadius(13),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
                Effect = new DropShadowEffect
                {
                    BlurRadius = 22,
                    ShadowDepth = 4,
                    Opacity = .35
                }
            };
            SetThemeResource(shell, Border.BackgroundProperty, "WindowBackground");
            SetThemeResource(shell, Border.BorderBrushProperty, "BorderStrong");

            // Three rows: a 42 px header, a star row that takes the remaining height for the
            // cards, and a 47 px status bar.
            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(42) });
            root.RowDefinitions.Add(new RowDefinition());
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(47) });

            var header = new Grid
            {
                Margin = new Thickness(4, 0, 2, 5),
                Cursor = Cursors.SizeAll
            };
            header.ColumnDefinitions.Add(new ColumnDefinition());
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var headerBrand = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            var headerAccent = new Border
            {
                Width = 4,
                Height = 23,
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 0, 9, 0)
            };
            SetThemeResource(headerAccent, Border.BackgroundProperty, "Accent");
            headerBrand.Children.Add(headerAccent);

            var headerTitles = new StackPanel();
            var headerTitle = ModeText("BRIDATEC", 14, "TextPrimary", FontWeights.Bold);
            var modeLabel = ModeText(pl ? "TRYB KOMPAKTOWY" : "COMPACT MODE", 9, "Accent", FontWeights.SemiBold);
            headerTitles.Children.Add(headerTitle);
            headerTitles.Children.Add(modeLabel);
            headerBrand.Children.Add(headerTitles);
            header.Children.Add(headerBrand);

            var headerButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Switching straight to the overlay works because OpenOverlayMode closes this compact
            // window itself as its first step.
            var overlayButton = ModeButton(pl ? "NAKŁADKA" : "OVERLAY", 86);
            overlayButton.Click += (_, _) => OpenOverlayMode();

            var expandButton = ModeButton(pl ? "PEŁNY" : "EXPAND", 76);
            expandButton.Click += (_, _) => RestoreMainFromCompanion();

            var closeButton = ModeButton("×", 34);
            closeButton.FontSize = 17;
            // The close glyph does the same as EXPAND: it leaves compact mode and brings the main
            // window back instead of closing the app.
            closeButton.Click += (_, _) => RestoreMainFromCompanion();

            headerButtons.Children.Add(overlayButton);
            headerButtons.Children.Add(expandButton);
            headerButtons.Children.Add(closeButton);
            Grid.SetColumn(headerButtons, 1);
            header.Children.Add(headerButtons);
            // WPF's DragMove throws InvalidOperationException when the left button is not down.
            // The state check skips most such cases, and the empty catch absorbs a release that
            // races the call.
            header.MouseLeftButtonDown += (_, e) =>
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                try
                {
                    window.DragMove();
                }
                catch
                {
                }
            };
            root.Children.Add(header);

            // Each card result exposes Card, Value, Sub, Graph and GraphHost. All of them are
            // stored below so updates can reach them without walking the tree.
            var cpuCard = CreateCompactMetricCard("CPU", "ChartCpu");
            var gpuCard = CreateCompactMetricCard("GPU", "ChartGpu");
            var ramCard = CreateCompactMetricCard("RAM", "ChartRam");
            var networkCard = CreateCompactMetricCard(pl ? "SIEĆ" : "NETWORK", "ChartNetwork");

            // Layout: CPU top-left, GPU top-right, RAM bottom-left, network bottom-right. A card
            // with no row or column set defaults to 0.
            var metricsGrid = new Grid
            {
                Margin = new Thickness(0, 3, 0, 3)
            };
            metricsGrid.RowDefinitions.Add(new RowDefinition());
            metricsGrid.RowDefinitions.Add(new RowDefinition());
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            metricsGrid.ColumnDefinitions.Add(new ColumnDefinition());
            metricsGrid.Children.Add(cpuCard.Card);
            Grid.SetColumn(gpuCard.Card, 1);
            metricsGrid.Children.Add(gpuCard.Card);
            Grid.SetRow(ramCard.Card, 1);
            metricsGrid.Children.Add(ramCard.Card);
            Grid.SetRow(networkCard.Card, 1);
            Grid.SetColumn(networkCard.Card, 1);
            metricsGrid.Children.Add(networkCard.Card);
            Grid.SetRow(metricsGrid, 1);
            root.Children.Add(metricsGrid);

            var statusBar = new Grid
            {
                Margin = new Thickness(7, 4, 6, 0)
            };
            statusBar.ColumnDefinitions.Add(new ColumnDefinition());
            statusBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            statusBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var statusText = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            var statusDot = new Ellipse
            {
                Width = 7,
                Height = 7,
                Margin = new Thickness(0, 0, 8, 0)
            };
            SetThemeResource(statusDot, Shape.FillProperty, "Success");
            var statusLabel = ModeText(pl ? "Usługa sprzętowa • na żywo" : "Hardware service • live", 10.5, "TextSecondary");
            statusText.Children.Add(statusDot);
            statusText.Children.Add(statusLabel);
            statusBar.Children.Add(statusText);

            // "FPS WAIT" is only the starting text. This same TextBlock is stored as FpsText for
            // later writes.
            var fpsText = ModeText("FPS WAIT", 9.5, "AccentBright", FontWeights.SemiBold);
            fpsText.Margin = new Thickness(0, 0, 14, 0);
            Grid.SetColumn(fpsText, 1);
            statusBar.Children.Add(fpsText);

            // The label and its colour reflect the always-on-top checkbox at open time: PINNED in
            // Accent when checked, NORMAL in TextMuted otherwise.
            var topmostText = ModeText(CompactAlwaysOnTopCheck.IsChecked == true ? (pl ? "PRZYPIĘTY" : "PINNED") : (pl ? "ZWYKŁY" : "NORMAL"), 9.5, CompactAlwaysOnTopCheck.IsChecked == true ? "Accent" : "TextMuted", FontWeights.SemiBold);
            Grid.SetColumn(topmostText, 2);
            statusBar.Children.Add(topmostText);
            Grid.SetRow(statusBar, 2);
            root.Children.Add(statusBar);

            shell.Child = root;
            window.Content = shell;
            _compactWindow = window;
            // Compact and overlay build the same record shape, differing only in IsOverlay. This
            // lets one update path fill either window.
            _compactModeUi = new CompanionModeUi
            {
                Window = window,
                IsOverlay = false,
                CpuValue = cpuCard.Value,
                CpuSub = cpuCard.Sub,
                GpuValue = gpuCard.Value,
                GpuSub = gpuCard.Sub,
                RamValue = ramCard.Value,
                RamSub = ramCard.Sub,
                NetworkValue = networkCard.Value,
                NetworkSub = networkCard.Sub,
                FpsText = fpsText,
                StatusText = statusLabel,
                StatusDot = statusDot,
                MetricsGrid = metricsGrid,
                CpuCard = cpuCard.Card,
                GpuCard = gpuCard.Card,
                RamCard = ramCard.Card,
                NetworkCard = networkCard.Card,
                CpuGraph = cpuCard.Graph,
                GpuGraph = gpuCard.Graph,
                RamGraph = ramCard.Graph,
                NetworkGraph = networkCard.Graph,
                GraphHosts = new FrameworkElement[] { cpuCard.GraphHost, gpuCard.GraphHost, ramCard.GraphHost, networkCard.GraphHost }
            };

            // Left/Top are tracked on every move, so the last position is known even if the window
            // is closed by the system rather than through CloseCompanionWindows.
            window.LocationChanged += (_, _) =>
            {
                _compactLeft = window.Left;
                _compactTop = window.Top;
            };
            // The tunnelling preview event catches Escape even when a child has focus. Marking it
            // handled stops it reaching that child.
            window.PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    RestoreMainFromCompanion();
                }
            };
            window.Closed += (_, _) =>
            {
                // This is evaluated before anything is cleared. It is true only when the window
                // closed on its own (not inside CloseCompanionWindows) while the main window is
                // hidden; in that case the main window is brought back.
                var closeMainNow = !_closingCompanionWindows && !IsVisible;
                // The reference check stops a late Closed from an older compact window from wiping
                // the fields of a newer one.
                if (ReferenceEquals(_compactWindow, window))
                {
                    _compactWindow = null;
                    _compactModeUi = null;
                }

                PersistCompanionPositions();
                UpdateTrayIconAvailability();
                UpdateFpsMonitorState();
                if (closeMainNow)
                {
                    // Queued at Background priority so the restore runs after the close has
                    // finished being processed, not inside the Closed handler.
                    Dispatcher.BeginInvoke(new Action(RestoreFromTray), DispatcherPriority.Background);
                }
            };
            // Fades from 0 to 1 over 160 ms. The default HoldEnd fill keeps the animated value at
            // 1 afterwards.
            window.Loaded += (_, _) =>
            {
                window.Opacity = 0;
                window.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(160)));
            };

            // The main window is hidden and the tray icon ensured before Show. This keeps the app
            // reachable while the main window has no taskbar entry.
            HideMainForCompanion();
            EnsureTrayIcon();
            UpdateCompanionMetricVisibility();
            UpdateCompanionGraphVisibility();
            // Fills the cards at once from the last snapshot instead of leaving them empty until
            // the next sensor update. This is skipped when no snapshot has arrived yet.
            if (_latestSensorSnapshot is not null)
            {
                UpdateCompanionModes(_latestSensorSnapshot);
            }
            window.Show();
            window.Activate();
            UpdateFpsMonitorState();
        }

        /// <summary>
        /// Builds the overlay window from the current size preset, which supplies every dimension
        /// and font size. Unlike the compact window it has no taskbar entry, its opacity is
        /// user-set, and dragging can be disabled.
        /// </summary>
        private void OpenOverlayMode()
        {
            CloseCompanionWindows();
            SetLastDisplayMode("Overlay");
            var pl = _language == "pl-PL";
            var preset = CurrentOverlayPreset();

            // Opacity is the slider value divided by 100, clamped to 0.55–1.0. For example, 40
            // gives 0.55 and 80 gives 0.80.
            var window = new Window
            {
                Width = preset.Width,
                Height = preset.Height,
                MinWidth = preset.Width,
                MinHeight = preset.Height,
                MaxWidth = preset.Width,
                MaxHeight = preset.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                Topmost = OverlayAlwaysOnTopCheck.IsChecked == true,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Opacity = Math.Clamp(OverlayOpacitySlider.Value / 100.0, 0.55, 1.0),
                Title = "BridaTec Overlay"
            };

            try
            {
                if (Icon != null)
                {
                    window.Icon = Icon;
                }
            }
            catch
            {
            }

            RestoreCompanionPosition(window, _overlayLeft, _overlayTop, true);

            var shell = new Border
            {
                CornerRadius = new CornerRadius(11),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(preset.ShellPadding),
                Effect = new DropShadowEffect
                {
                    BlurRadius = 18,
                    ShadowDepth = 3,
                    Opacity = .30
                }
            };
            // The overlay uses the PopupBackground key, while the compact shell uses
            // WindowBackground.
            SetThemeResource(shell, Border.BackgroundProperty, "PopupBackground");
            SetThemeResource(shell, Border.BorderBrushProperty, "BorderStrong");

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(preset.HeaderHeight) });
            root.RowDefinitions.Add(new RowDefinition());

            var header = new Grid
            {
                Margin = new Thickness(5, 0, 2, 5),
                Cursor = Cursors.SizeAll
            };
            header.ColumnDefinitions.Add(new ColumnDefinition());
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var brand = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            var dot = new Ellipse
            {
                Width = 7,
                Height = 7,
                Margin = new Thickness(0, 0, 7, 0)
            };
            SetThemeResource(dot, Shape.FillProperty, "Success");
            var title = ModeText("BRIDATEC", preset.HeaderFont, "TextPrimary", FontWeights.Bold);
            var liveText = ModeText("  •  " + (pl ? "NAKŁADKA NA ŻYWO" : "LIVE OVERLAY"), preset.StatusFont, "Accent", FontWeights.SemiBold);
            var fpsText = ModeText("  •  FPS WAIT", preset.StatusFont, "AccentBright", FontWeights.SemiBold);
            brand.Children.Add(dot);
            brand.Children.Add(title);
            brand.Children.Add(liveText);
            brand.Children.Add(fpsText);
            header.Children.Add(brand);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            // The size button shows the preset's short label, and each click cycles to the next
            // overlay size.
            var sizeButton = ModeButton(preset.ShortLabel, 30);
            sizeButton.Height = preset.ActionHeight;
            sizeButton.ToolTip = _language == "pl-PL" ? "Zmień rozmiar nakładki" : "Cycle overlay size";
            sizeButton.Click += (_, _) => CycleOverlaySize();
            var compactButton = ModeButton(pl ? "KOMPAKT" : "COMPACT", preset.CompactButtonWidth);
            compactButton.Height = preset.ActionHeight;
            compactButton.Click += (_, _) => OpenCompactMode();
            var expandButton = ModeButton(pl ? "PEŁNY" : "EXPAND", preset.ExpandButtonWidth);
            expandButton.Height = preset.ActionHeight;
            expandButton.Click += (_, _) => RestoreMainFromCompanion();
            var closeButton = ModeButton("×", 30);
            closeButton.Height = preset.ActionHeight;
            // The close glyph is 18 pt when the preset's value font is 24 or larger, and 16 pt
            // otherwise.
            closeButton.FontSize = preset.ValueFont >= 24 ? 18 : 16;
            // The size name is compared case-insensitively. For "Small", button text drops to 9 pt
            // and padding shrinks so the row fits the narrower header.
            if (string.Equals(_overlaySize, "Small", StringComparison.OrdinalIgnoreCase))
            {
                sizeButton.FontSize = 9;
                compactButton.FontSize = 9;
                expandButton.FontSize = 9;
                sizeButton.Padding = new Thickness(3, 0, 3, 0);
                compactButton.Padding = new Thickness(4, 0, 4, 0);
                expandButton.Padding = new Thickness(4, 0, 4, 0);
                closeButton.Padding = new Thickness(2, 0, 2, 0);
            }
            closeButton.Click += (_, _) => RestoreMainFromCompanion();
            buttons.Children.Add(sizeButton);
            buttons.Children.Add(compactButton);
            buttons.Children.Add(expandButton);
            buttons.Children.Add(closeButton);
            Grid.SetColumn(buttons, 1);
            header.Children.Add(buttons);

            // Lock and click-through are read on every press, so toggling either one takes effect
            // without reopening the overlay.
            header.MouseLeftButtonDown += (_, e) =>
            {
                if (OverlayLockPositionCheck.IsChecked == true || OverlayClickThroughCheck.IsChecked == true)
                {
                    return;
                }

                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                try
                {
                    window.DragMove();
                }
                catch
                {
                }
            };
            root.Children.Add(header);

            var metrics = new Grid();
            // Four equal star columns, filled in order: CPU, GPU, RAM, network.
            for (var i = 0; i < 4; i++)
            {
                metrics.ColumnDefinitions.Add(new ColumnDefinition());
            }

            var cpu = CreateOverlayMetricCard("CPU", "ChartCpu", preset);
            var gpu = CreateOverlayMetricCard("GPU", "ChartGpu", preset);
            var ram = CreateOverlayMetricCard("RAM", "ChartRam", preset);
            var network = CreateOverlayMetricCard(pl ? "SIEĆ" : "NETWORK", "ChartNetwork", preset);
            metrics.Children.Add(cpu.Card);
            Grid.SetColumn(gpu.Card, 1);
            metrics.Children.Add(gpu.Card);
            Grid.SetColumn(ram.Card, 2);
            metrics.Children.Add(ram.Card);
            Grid.SetColumn(network.Card, 3);
            metrics.Children.Add(network.Card);
            Grid.SetRow(metrics, 1);
            root.Children.Add(metrics);

            shell.Child = root;
            window.Content = shell;
            _overlayWindow = window;
            // In the overlay, the status slot holds the "LIVE OVERLAY" text and the header dot,
            // because there is no separate status bar.
            _overlayModeUi = new CompanionModeUi
            {
                Window = window,
                IsOverlay = true,
                CpuValue = cpu.Value,
                CpuSub = cpu.Sub,
                GpuValue = gpu.Value,
                GpuSub = gpu.Sub,
                RamValue = ram.Value,
                RamSub = ram.Sub,
                NetworkValue = network.Value,
                NetworkSub = network.Sub,
                FpsText = fpsText,
                StatusText = liveText,
                StatusDot = dot,
                MetricsGrid = metrics,
                CpuCard = cpu.Card,
                GpuCard = gpu.Card,
                RamCard = ram.Card,
                NetworkCard = network.Card,
                CpuGraph = cpu.Graph,
                GpuGraph = gpu.Graph,
                RamGraph = ram.Graph,
                NetworkGraph = network.Graph,
                GraphHosts = new FrameworkElement[] { cpu.GraphHost, gpu.GraphHost, ram.GraphHost, network.GraphHost }
            };
            // SourceInitialized fires once the native window handle exists. The interaction style
            // is applied from that point.
            window.SourceInitialized += (_, _) => ApplyOverlayInteractionStyle();
            window.LocationChanged += (_, _) =>
            {
                _overlayLeft = window.Left;
                _overlayTop = window.Top;
            };
            window.PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    RestoreMainFromCompanion();
                }
            };
            window.Closed += (_, _) =>
            {
                var closeMainNow = !_closingCompanionWindows && !IsVisible;
                if (ReferenceEquals(_overlayWindow, window))
                {
                    _overlayWindow = null;
                    _overlayModeUi = null;
                }

                PersistCompanionPositions();
                UpdateTrayIconAvailability();
                // Unlike the compact close path, this one also rebuilds the tray menu.
                BuildTrayMenu();
                UpdateFpsMonitorState();
                if (closeMainNow)
                {
                    Dispatcher.BeginInvoke(new Action(RestoreFromTray), DispatcherPriority.Background);
                }
            };
            window.Loaded += (_, _) =>
            {
                // The opacity is read again at load time. Setting the base value first and
                // animating with FillBehavior.Stop means that when the 140 ms fade ends, the
                // animation is removed and the base value remains. Later direct Opacity
                // assignments can then take effect, whereas a held animation would override them.
                var targetOpacity = Math.Clamp(OverlayOpacitySlider.Value / 100.0, 0.55, 1.0);
                window.Opacity = targetOpacity;
                var fade = new DoubleAnimation(0, targetOpacity, TimeSpan.FromMilliseconds(140))
                {
                    FillBehavior = FillBehavior.Stop
                };
                window.BeginAnimation(OpacityProperty, fade);
                // The tray menu is rebuilt once the overlay is loaded.
                BuildTrayMenu();
            };

            HideMainForCompanion();
            EnsureTrayIcon();
            UpdateCompanionMetricVisibility();
            UpdateCompanionGraphVisibility();
            if (_latestSensorSnapshot is not null)
            {
                UpdateCompanionModes(_latestSensorSnapshot);
            }
            window.Show();
            UpdateFpsMonitorState();
        }

        /// <summary>
        /// Saves which state the main window should come back in, then removes it from view and
        /// from the taskbar.
        /// </summary>
        private void HideMainForCompanion()
        {
            // A minimized window keeps whatever state was saved earlier. Maximized is stored as
            // Maximized and anything else as Normal, so a restore never reopens the window
            // minimized.
            if (WindowState != WindowState.Minimized)
            {
                _windowStateBeforeTray = WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
            }

            ShowInTaskbar = false;
            Hide();
        }

        /// <summary>
        /// The mode is set to Normal first. The companions are then closed with
        /// _closingCompanionWindows set, so their Closed handlers do not queue their own restore
        /// and RestoreFromTray runs only from here.
        /// </summary>
        private void RestoreMainFromCompanion()
        {
            SetLastDisplayMode("Normal");
            CloseCompanionWindows();
            RestoreFromTray();
        }

        /// <summary>
        /// Closes whichever companion windows exist. The _closingCompanionWindows flag makes nested
        /// calls return at once and tells the Closed handlers that this close is deliberate.
        /// </summary>
        private void CloseCompanionWindows()
        {
            if (_closingCompanionWindows)
            {
                return;
            }

            _closingCompanionWindows = true;
            try
            {
                if (_compactWindow is not null)
                {
                    // Positions are copied before Close, because the window fields are nulled in
                    // finally.
                    _compactLeft = _compactWindow.Left;
                    _compactTop = _compactWindow.Top;
                    _compactWindow.Close();
                }

                if (_overlayWindow is not null)
                {
                    _overlayLeft = _overlayWindow.Left;
                    _overlayTop = _overlayWindow.Top;
                    _overlayWindow.Close();
                }
            }
            catch
            {
            }
            finally
            {
                _compactWindow = null;
                _overlayWindow = null;
                _compactModeUi = null;
                _overlayModeUi = null;
                _closingCompanionWindows = false;
            }

            // Runs after finally, so positions are saved and tray and FPS state refreshed even
            // when a close threw.
            PersistCompanionPositions();
            UpdateTrayIconAvailability();
            UpdateFpsMonitorState();
        }

        /// <summary>
        /// Nothing is written while _loadingSettings is set. Each coordinate is saved on its own
        /// and only when finite, so NaN or an infinity is never stored. Invariant culture keeps the
        /// format fixed: 12.5 is stored as "12.5", never "12,5" under pl-PL.
        /// </summary>
        private void PersistCompanionPositions()
        {
            if (_loadingSettings)
            {
                return;
            }

            if (double.IsFinite(_compactLeft))
            {
                SaveSetting("CompactLeft", _compactLeft.ToString(CultureInfo.InvariantCulture));
            }

            if (double.IsFinite(_compactTop))
            {
                SaveSetting("CompactTop", _compactTop.ToString(CultureInfo.InvariantCulture));
            }

            if (double.IsFinite(_overlayLeft))
            {
                SaveSetting("OverlayLeft", _overlayLeft.ToString(CultureInfo.InvariantCulture));
            }

            if (double.IsFinite(_overlayTop))
            {
                SaveSetting("OverlayTop", _overlayTop.ToString(CultureInfo.InvariantCulture));
            }
        }

    }
}
