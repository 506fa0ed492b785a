using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BridaTec.App.Services;
using MessageBox = System.Windows.MessageBox;
using BridaTecWindowsDpiScalingService = BridaTec.App.Services.WindowsDpiScalingService;

namespace BridaTec.App;

public partial class MainWindow
{
    private void NavigationButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is string section)
        {
            ShowSection(section);
        }
    }

}
