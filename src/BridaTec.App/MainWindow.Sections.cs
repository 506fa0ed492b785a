/*
 * Switches the main area between the dashboard and the seven section panels and marks the matching
 * sidebar button. The section string must equal a navigation button's Tag: ShowSection collapses
 * every panel, shows the named one, loads fresh data for Storage, Network and Users as they open,
 * then recolours the buttons.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow
{
    private void ShowSection(string section, bool saveToHistory = true)
    {
        // A false result returns before anything changes, leaving the current panel and highlight
        // as they were.
        if (!CloseOtherFloatingPanels(section))
        {
            return;
        }

        DashboardContent.Visibility = Visibility.Collapsed;
        PerformanceSection.Visibility = Visibility.Collapsed;
        SettingsSection.Visibility = Visibility.Collapsed;
        SystemInfoSection.Visibility = Visibility.Collapsed;
        ProcessesSection.Visibility = Visibility.Collapsed;
        StorageSection.Visibility = Visibility.Collapsed;
        NetworkSection.Visibility = Visibility.Collapsed;
        UsersSection.Visibility = Visibility.Collapsed;

        switch (section)
        {
            case "Performance":
                PerformanceSection.Visibility = Visibility.Visible;
                break;
            case "Processes":
                ProcessesSection.Visibility = Visibility.Visible;
                break;
            case "Storage":
                StorageSection.Visibility = Visibility.Visible;
                RefreshStorage();
                break;
            case "Network":
                NetworkSection.Visibility = Visibility.Visible;
                RefreshNetwork();
                break;
            case "Users":
                UsersSection.Visibility = Visibility.Visible;
                // The task is discarded, so the panel shows without waiting for the user list to
                // load.
                _ = RefreshUsersAsync(false);
                break;
            case "SystemInfo":
                SystemInfoSection.Visibility = Visibility.Visible;
                break;
            case "Settings":
                SettingsSection.Visibility = Visibility.Visible;
                break;
            // Any unmatched name, "Dashboard" included, shows the dashboard.
            default:
                DashboardContent.Visibility = Visibility.Visible;
                break;
        }

        HighlightNavigation(section);

    }

    private bool CloseOtherFloatingPanels(string targetSection)
    {
        return true;
    }

    private void HighlightNavigation(string section)
    {
        var buttons = new[] { DashboardButton, PerformanceButton, ProcessesButton, StorageButton, NetworkButton, UsersButton, SystemInfoButton, SettingsButton };

        foreach (var button in buttons)
        {
            // Equals compares the Tag and section strings by value; an unknown section name shows
            // the dashboard but leaves every button transparent.
            button.Background = Equals(button.Tag, section) ? ThemeBrush("SelectedBackground") : Brushes.Transparent;
        }
    }

}
