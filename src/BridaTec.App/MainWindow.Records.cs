/*
 * Declares immutable nested records for MainWindow data about users, drives, notifications and
 * overlay layout; they compare by value and change only by copying with a with expression.
 */
using System.Net.NetworkInformation;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// MemoryText and MemoryBytes are stored separately, so they can disagree unless built
    /// together; Processes stays a mutable list inside the immutable record.
    /// </summary>
    private sealed record UserRow(
        string UserName,
        string StatusText,
        int ProcessCount,
        string MemoryText,
        long MemoryBytes,
        List<UserProcessRow> Processes);

    private sealed record StorageDriveRow(
        string DisplayName,
        string Details,
        string PercentText,
        string UsageText,
        string UsedText,
        string FreeText,
        string TotalText,
        double BarWidth,
        long TotalBytes,
        long FreeBytes);

    /// <summary>
    /// Marking a notification read means making a copy with Read set.
    /// </summary>
    private sealed record AppNotification(
        DateTime Time,
        string Title,
        string Message,
        string Kind,
        bool Read);

    /// <summary>
    /// ShortLabel is the only member that is not a double.
    /// </summary>
    private sealed record OverlayLayoutPreset(
        double Width,
        double Height,
        double HeaderHeight,
        double ShellPadding,
        double CardHorizontalPadding,
        double CardVerticalPadding,
        double CardMargin,
        double HeadingFont,
        double ValueFont,
        double SubFont,
        double GraphWidth,
        double GraphHeight,
        double GraphTopMargin,
        double HeaderFont,
        double StatusFont,
        double ActionHeight,
        double CompactButtonWidth,
        double ExpandButtonWidth,
        string ShortLabel);
}
