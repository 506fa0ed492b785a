using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using BridaTec.App.Services;
using MessageBox = System.Windows.MessageBox;
using BridaTecStartupService = BridaTec.App.Services.StartupService;
using BridaTecWindowsDpiScalingService = BridaTec.App.Services.WindowsDpiScalingService;

namespace BridaTec.App;

public partial class MainWindow
{
    private void PerformanceSummaryInfo_Click(object sender, RoutedEventArgs e)
    {
        var lang = _settings.Language ?? "pl";
        var isEn = string.Equals(lang, "en", StringComparison.OrdinalIgnoreCase);
        var msg = isEn
            ? "Latest temperature readings.\nUsage and memory are shown in the detail cards below."
            : "Ostatnie odczyty temperatur.\nUżycie i pamięć są pokazane w kartach poniżej.";
        var title = isEn ? "Quick summary" : "Szybkie podsumowanie";
        MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
        e.Handled = true;
    }

}
