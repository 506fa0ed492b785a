/*
 * Shows the installed version beside an offered update and its notes. It then either closes or
 * opens the update's download address. The update passed to the constructor is kept for
 * Download_Click.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace BridaTec.App;

public partial class UpdateWindow : Window
{
    private readonly AvailableUpdate _update;

    public UpdateWindow(AvailableUpdate update)
    {
        _update = update;
        InitializeComponent();

        var installed = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "Unknown";
        VersionText.Text = $"Installed {installed}   →   Available {update.VersionText}";
        NotesText.Text = update.Notes;
    }

    private void Later_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Download_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute lets the system open the address with its associated handler. The
            // window closes only if the start succeeds; otherwise it stays open behind the
            // message.
            Process.Start(new ProcessStartInfo(_update.DownloadUrl) { UseShellExecute = true });
            Close();
        }
        catch
        {
            MessageBox.Show(
                "The update page could not be opened. Please download the latest setup from downloads.example.",
                "BridaTec update", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
