/*
 * Opens the notifications window from the header's bell Border and marks the mouse press handled
 * so it bubbles no further.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace BridaTec.App;

public partial class MainWindow
{
    private void NotificationButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ShowNotificationsWindow();
        e.Handled = true;
    }

}
