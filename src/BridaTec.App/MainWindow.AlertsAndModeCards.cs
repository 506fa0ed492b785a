/*
 * Handles the start-with-Windows toggle and hardware threshold alerts, and builds the theme-bound
 * controls used by mode cards and the overlay. EvaluateHardwareAlerts picks CPU, GPU and RAM
 * readings from a sensor snapshot and hands each to CheckAlert. CheckAlert keeps a per-component
 * active flag and last-alert time in window fields, so these persist between snapshots and a
 * sustained high value raises one notification rather than one per snapshot. The card builders
 * combine ModeCard, ModeText and CreateModeGraph into a four-row grid and return the value text,
 * sub text and graph path so callers can update them later. Overlay size changes go through
 * ApplyOverlaySize, which stores the choice and syncs the combo box; when a reopen is requested
 * and the overlay is showing, it also closes the overlay and queues a rebuild.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BridaTec.Core;
using WpfApplication = System.Windows.Application;
using WpfClipboard = System.Windows.Clipboard;
using WpfColor = System.Windows.Media.Color;
using WpfControlTemplate = System.Windows.Controls.ControlTemplate;
using WpfDragEventArgs = System.Windows.DragEventArgs;
using WpfDataFormats = System.Windows.DataFormats;
using WpfListBoxItem = System.Windows.Controls.ListBoxItem;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxImage = System.Windows.MessageBoxImage;
using WpfMessageBoxResult = System.Windows.MessageBoxResult;
using WpfBrush = System.Windows.Media.Brush;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfColorConverter = System.Windows.Media.ColorConverter;
using WpfDrawing = System.Windows.Media.Drawing;
using WpfFontFamily = System.Windows.Media.FontFamily;
using WpfImage = System.Windows.Controls.Image;
using WpfPoint = System.Windows.Point;
using WpfTimer = System.Windows.Threading.DispatcherTimer;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Path = System.Windows.Shapes.Path;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Brush = System.Windows.Media.Brush;
using ColorConverter = System.Windows.Media.ColorConverter;
using FontFamily = System.Windows.Media.FontFamily;
using Rectangle = System.Drawing.Rectangle;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// If registering the startup entry fails, the checkbox is set back to its previous state so it
    /// matches what was actually applied.
    /// </summary>
    private void StartWithWindowsCheck_Click(object sender, RoutedEventArgs e)
    {
        var enabled = StartWithWindowsCheck.IsChecked == true;

        if (!UpdateStartupRegistration(enabled, true))
        {
            // _loadingSettings is raised only while the box is set back, which marks that change
            // as programmatic rather than a user click.
            _loadingSettings = true;
            StartWithWindowsCheck.IsChecked = !enabled;
            _loadingSettings = false;
        }
    }

    /// <summary>
    /// Raises a sample warning notification and toast through the same AddNotification path used by
    /// real alerts. The text is Polish when _language is exactly "pl-PL" and English otherwise.
    /// </summary>
    private void TestAlertButton_Click(object sender, RoutedEventArgs e)
    {
        var title = _language == "pl-PL"
            ? "Test alertu BridaTec"
            : "BridaTec alert test";

        var message = _language == "pl-PL"
            ? "Powiadomienia sprzętowe działają poprawnie."
            : "Hardware notifications are working correctly.";

        AddNotification(
            title,
            message,
            "Warning",
            toast: true);
    }

    private void EvaluateHardwareAlerts(SensorSnapshot snapshot)
    {
        // A null checkbox counts as unchecked, so alerts are skipped until the control exists and
        // is ticked.
        if (HardwareAlertsCheck?.IsChecked != true)
        {
            return;
        }

        var readings = snapshot.Readings;

        var cpu = FindCpuTemperature(readings);
        // For the GPU, a core temperature is preferred, and any GPU temperature is used when no
        // core temperature is found.
        var gpu =
            Find(readings, "gpu", "temperature", "core") ??
            Find(readings, "gpu", "temperature", null);

        // For RAM, the lookup tries a memory load, then a RAM load, then a match by sensor. Only
        // when all of these fail is the dedicated fallback used.
        var ram =
            Find(readings, "memory", "load", "memory") ??
            Find(readings, "ram", "load", null) ??
            FindBySensor(readings, "load", "memory");

        if (ram == null)
        {
            ram = FindMemoryLoadFallback(readings);
        }

        // A missing reading passes null, which CheckAlert treats as clearing the alert. Default
        // thresholds (85, 85 and 90) apply only while a slider is null.
        CheckAlert(
            ref _alertCpuActive,
            ref _lastCpuAlertAt,
            cpu?.Value,
            CpuAlertSlider?.Value ?? 85,
            "CPU",
            "temperature");

        CheckAlert(
            ref _alertGpuActive,
            ref _lastGpuAlertAt,
            gpu?.Value,
            GpuAlertSlider?.Value ?? 85,
            "GPU",
            "temperature");

        CheckAlert(
            ref _alertRamActive,
            ref _lastRamAlertAt,
            ram?.Value,
            RamAlertSlider?.Value ?? 90,
            "RAM",
            "usage");
    }

    /// <summary>
    /// The state is passed by ref so one method can drive three independent flag and timestamp
    /// pairs. An alert fires when the value reaches the threshold while inactive and more than 5
    /// seconds have passed since the last one. The alert is re-armed only after the value drops
    /// below the threshold minus the hysteresis. Example, CPU at 85: a reading of 86 alerts; 84
    /// does nothing because it is not below 82; 81 re-arms; a later 85 alerts again if the cooldown
    /// has passed.
    /// </summary>
    private void CheckAlert(
        ref bool active,
        ref DateTime lastAlertAt,
        double? value,
        double threshold,
        string component,
        string metric)
    {
        // With no value, the component is re-armed immediately, so the next valid reading at or
        // above the threshold can alert.
        if (value == null)
        {
            active = false;
            return;
        }

        // Temperatures use a 3-degree band and usage uses a 5-point band, e.g. a RAM threshold of
        // 90 re-arms only below 85.
        var hysteresis = metric == "temperature"
            ? 3.0
            : 5.0;

        if (value >= threshold)
        {
            // The cooldown is measured against lastAlertAt, which is only updated when an alert
            // fires.
            var cooldownPassed =
                DateTime.Now - lastAlertAt >
                TimeSpan.FromSeconds(5);

            // Readings at or above the threshold while already active fall through and change
            // nothing.
            if (!active && cooldownPassed)
            {
                active = true;
                lastAlertAt = DateTime.Now;

                System.Media.SystemSounds.Exclamation.Play();

                string valueText;

                if (metric == "temperature")
                {
                    valueText = FormatTemperatureSetting(value.Value);
                }
                else
                {
                    // Usage values show at most one decimal, e.g. 91.24 becomes "91.2%". The
                    // threshold is rounded to a whole number, e.g. 89.6 becomes "90%".
                    valueText = $"{value.Value:0.#}%";
                }

                string thresholdText;

                if (metric == "temperature")
                {
                    thresholdText =
                        FormatTemperatureSetting(threshold);
                }
                else
                {
                    thresholdText = $"{threshold:0}%";
                }

                var message = _language == "pl-PL"
                    ? $"{component}: {(metric == "temperature" ? "temperatura" : "użycie")} osiągnęła wartość {valueText} (próg ostrzeżenia {thresholdText})."
                    : $"{component} {metric} reached {valueText} (warning level {thresholdText}).";

                var title = _language == "pl-PL"
                    ? $"Ostrzeżenie: {component}"
                    : $"{component} warning";

                AddNotification(
                    title,
                    message,
                    "Warning",
                    toast: true);
            }
        }
        else if (value < threshold - hysteresis)
        {
            active = false;
        }
    }


    /// <summary>
    /// SetResourceReference binds the property to the resource key rather than copying the current
    /// brush, so elements follow later theme dictionary changes.
    /// </summary>
    private void SetThemeResource(FrameworkElement element, DependencyProperty property, string resourceKey)
    {
        element.SetResourceReference(property, resourceKey);
    }

    /// <summary>
    /// Builds a vertically centred label whose foreground follows the given theme key, with normal
    /// weight when none is given.
    /// </summary>
    private TextBlock ModeText(string text, double size, string resourceKey = "TextPrimary", FontWeight? weight = null)
    {
        var textBlock = new TextBlock
        {
            Text = text,
            FontSize = size,
            FontWeight = weight ?? FontWeights.Normal,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetThemeResource(textBlock, TextBlock.ForegroundProperty, resourceKey);
        return textBlock;
    }
    /// <summary>
    /// Size, margin, padding and cursor are set as local values, which in WPF outrank style
    /// setters, so the toolbar style cannot change them. The theme brushes are applied only when
    /// that style is not found.
    /// </summary>
    private Button ModeButton(string text, double width = 76)
    {
        var button = new Button();

        button.Content = text;
        button.Width = width;
        button.Height = 30;
        button.Margin = new Thickness(6, 0, 0, 0);
        button.Padding = new Thickness(8, 0, 8, 0);
        button.Cursor = System.Windows.Input.Cursors.Hand;
        button.BorderThickness = new Thickness(1);

        if (TryFindResource("SysToolbarButtonStyle") is Style toolbarButtonStyle)
        {
            button.Style = toolbarButtonStyle;
        }
        else
        {
            SetThemeResource(button, Control.ForegroundProperty, "TextPrimary");
            SetThemeResource(button, Control.BackgroundProperty, "InputBackground");
            SetThemeResource(button, Control.BorderBrushProperty, "PanelBorder");
        }

        return button;
    }

    /// <summary>
    /// Rounded, padded panel used as the outer frame of every mode card; callers may replace its
    /// padding and margin afterwards.
    /// </summary>
    private Border ModeCard()
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(15),
            Margin = new Thickness(5)
        };

        SetThemeResource(card, Border.BackgroundProperty, "PanelBackground");
        SetThemeResource(card, Border.BorderBrushProperty, "PanelBorder");
        return card;
    }

    /// <summary>
    /// The path is drawn in a fixed 100 by 40 canvas, and the Fill-stretched Viewbox scales that
    /// space unevenly to the requested size. For example, 150 by 34 scales x by 1.5 and y by 0.85.
    /// ClipToBounds stops strokes from drawing outside the canvas. The Viewbox is returned as the
    /// layout element and the Path so callers can set its geometry.
    /// </summary>
    private (FrameworkElement element, Path path) CreateModeGraph(string resourceKey, double width, double height)
    {
        var canvas = new Canvas
        {
            Width = 100,
            Height = 40,
            ClipToBounds = true
        };

        var path = new Path
        {
            StrokeThickness = 2.15,
            SnapsToDevicePixels = true,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        };

        SetThemeResource(path, Shape.StrokeProperty, resourceKey);
        canvas.Children.Add(path);

        var viewbox = new Viewbox
        {
            Width = width,
            Height = height,
            Stretch = Stretch.Fill,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Child = canvas
        };

        return (viewbox, path);
    }

    /// <summary>
    /// The rows are label, value, sub text and a star row for the graph, so the graph takes
    /// whatever height is left. Value and sub text start as "--" until the first update.
    /// </summary>
    private (Border Card, TextBlock Value, TextBlock Sub, Path Graph, FrameworkElement GraphHost) CreateCompactMetricCard(
        string label,
        string graphResource)
    {
        var border = ModeCard();
        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var labelText = ModeText(label, 11, "TextMuted", FontWeights.SemiBold);
        grid.Children.Add(labelText);

        var valueText = ModeText("--", 28, "TextPrimary", FontWeights.SemiBold);
        valueText.Margin = new Thickness(0, 5, 0, 0);
        Grid.SetRow(valueText, 1);
        grid.Children.Add(valueText);

        var subText = ModeText("--", 11, "TextSecondary");
        subText.Margin = new Thickness(0, 4, 0, 0);
        subText.TextTrimming = TextTrimming.CharacterEllipsis;
        Grid.SetRow(subText, 2);
        grid.Children.Add(subText);

        var graph = CreateModeGraph(graphResource, 150, 34);
        graph.element.Margin = new Thickness(0, 9, 0, 0);
        Grid.SetRow(graph.element, 3);
        grid.Children.Add(graph.element);

        border.Child = grid;
        return (border, valueText, subText, graph.path, graph.element);
    }

    /// <summary>
    /// Only the exact strings "Small" and "Big" select their presets; any other value gets the
    /// Normal preset.
    /// </summary>
    private OverlayLayoutPreset CurrentOverlayPreset()
    {
        return _overlaySize switch
        {
            "Small" => new OverlayLayoutPreset(
                590, 174,
                29, 6, 7, 5,
                2.5, 8,
                15.5, 7.8,
                118, 30,
                4, 9.2, 8.2,
                25, 68, 62,
                "S"),
            "Big" => new OverlayLayoutPreset(
                800, 224,
                39, 10, 16, 12,
                5.0, 11,
                27, 11,
                158, 46,
                8, 12, 10.5,
                32, 94, 82,
                "B"),
            _ => new OverlayLayoutPreset(
                660, 188,
                32, 8, 12, 9,
                4.0, 9.5,
                20, 9.5,
                128, 34,
                6, 10.5, 9.5,
                28, 84, 72,
                "N")
        };
    }

    private void ApplyOverlaySize(string tag, bool save, bool reopenIfVisible)
    {
        // Any tag other than exactly "Small" or "Big" becomes "Normal", e.g. "big" or null gives
        // "Normal".
        var normalized = tag is "Small" or "Big" ? tag : "Normal";

        // It exits early only when the size is unchanged and no visible overlay needs a reopen. So
        // applying the same size with reopenIfVisible to a visible overlay still saves and
        // rebuilds it.
        if (string.Equals(_overlaySize, normalized, StringComparison.OrdinalIgnoreCase)
            && (!reopenIfVisible || _overlayWindow?.IsVisible != true))
        {
            return;
        }

        _overlaySize = normalized;

        if (save)
        {
            SaveSetting("OverlaySize", _overlaySize);
        }

        // The flag marks the combo selection as programmatic while it is synced, and the finally
        // clears it even if selection throws.
        _applyingOverlaySizeSelection = true;
        try
        {
            SelectComboTag(OverlaySizeCombo, _overlaySize);
        }
        finally
        {
            _applyingOverlaySizeSelection = false;
        }

        if (reopenIfVisible && _overlayWindow?.IsVisible == true)
        {
            ReopenOverlayForLayoutChange();
        }
    }

    /// <summary>
    /// Cycles Small to Normal to Big and back to Small; an unrecognised current value moves to
    /// Small.
    /// </summary>
    private void CycleOverlaySize()
    {
        var next = _overlaySize switch
        {
            "Small" => "Normal",
            "Normal" => "Big",
            _ => "Small"
        };

        ApplyOverlaySize(next, save: true, reopenIfVisible: true);
    }

    private void ReopenOverlayForLayoutChange()
    {
        if (_overlayWindow == null)
        {
            return;
        }

        // The position is captured before closing, while the window still reports it.
        _overlayLeft = _overlayWindow.Left;
        _overlayTop = _overlayWindow.Top;

        // _closingCompanionWindows is true only for the duration of the close call.
        _closingCompanionWindows = true;
        try
        {
            _overlayWindow.Close();
        }
        catch
        {
        }
        finally
        {
            // The references are cleared in finally, so even a close that throws leaves no stale
            // window or UI object behind.
            _overlayWindow = null;
            _overlayModeUi = null;
            _closingCompanionWindows = false;
        }

        // Let WPF remove the closing window first, then show a freshly built
        // overlay for the selected size.
        Dispatcher.BeginInvoke(new Action(OpenOverlayMode), System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Same four-row layout as the compact card, but padding, fonts and graph size come from the
    /// preset. The card margin is horizontal only.
    /// </summary>
    private (Border Card, TextBlock Value, TextBlock Sub, Path Graph, FrameworkElement GraphHost) CreateOverlayMetricCard(
        string label,
        string graphResource,
        OverlayLayoutPreset preset)
    {
        var border = ModeCard();
        border.Padding = new Thickness(preset.CardHorizontalPadding, preset.CardVerticalPadding, preset.CardHorizontalPadding, preset.CardVerticalPadding);
        border.Margin = new Thickness(preset.CardMargin, 0, preset.CardMargin, 0);

        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var labelText = ModeText(label, preset.HeadingFont, "TextMuted", FontWeights.SemiBold);
        grid.Children.Add(labelText);

        var valueText = ModeText("--", preset.ValueFont, "TextPrimary", FontWeights.SemiBold);
        // Larger value fonts get more top spacing, e.g. a 28-point value gets 4 and a 20-point
        // value gets 2.
        valueText.Margin = new Thickness(0, preset.ValueFont >= 24 ? 4 : 2, 0, 0);
        Grid.SetRow(valueText, 1);
        grid.Children.Add(valueText);

        var subText = ModeText("--", preset.SubFont, "TextSecondary");
        subText.Margin = new Thickness(0, 1, 0, 0);
        subText.TextTrimming = TextTrimming.CharacterEllipsis;
        Grid.SetRow(subText, 2);
        grid.Children.Add(subText);

        var graph = CreateModeGraph(graphResource, preset.GraphWidth, preset.GraphHeight);
        graph.element.Margin = new Thickness(0, preset.GraphTopMargin, 0, 0);
        graph.element.VerticalAlignment = VerticalAlignment.Bottom;
        Grid.SetRow(graph.element, 3);
        grid.Children.Add(graph.element);

        border.Child = grid;
        return (border, valueText, subText, graph.path, graph.element);
    }
}
