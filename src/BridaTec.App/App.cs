/*
 * Shows a splash window, builds the main window hidden, waits for the splash to finish playing,
 * then shows the main window, fades it in and closes the splash.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace BridaTec.App;

public partial class App : System.Windows.Application
{
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Keeps the app running while the splash is the only window.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        var splash = new SplashWindow();
        splash.Show();

        // Waits at ContextIdle priority so the splash is drawn before the main window is built.
        await Dispatcher.InvokeAsync(static () => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

        var mainWindow = new MainWindow { Opacity = 0 };

        await splash.PlayAsync();

        MainWindow = mainWindow;
        mainWindow.Show();
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        var fade = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(260))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
        };
        mainWindow.BeginAnimation(UIElement.OpacityProperty, fade);

        splash.Close();
    }
}
