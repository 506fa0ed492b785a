/*
 * Plays a timed intro animation on the splash window and returns only after the window has faded
 * out. PlayAsync starts the brand group's fade, slide and scale together with a delayed pulse-line
 * growth. It then waits a fixed time, fades the whole window, and waits for that fade, so a caller
 * can await it before closing the window.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace BridaTec.App;

public partial class SplashWindow
{
    public SplashWindow()
    {
        InitializeComponent();
    }

    public async Task PlayAsync()
    {
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        BrandGroup.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(620))
        {
            EasingFunction = ease
        });
        // The slide from -44 to 0 and the scale from 0.94 to 1 share the 850 ms ease-out, so the
        // brand settles in place as it finishes growing.
        BrandTranslate.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty,
            new DoubleAnimation(-44, 0, TimeSpan.FromMilliseconds(850)) { EasingFunction = ease });
        BrandScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty,
            new DoubleAnimation(0.94, 1, TimeSpan.FromMilliseconds(850)) { EasingFunction = ease });
        BrandScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty,
            new DoubleAnimation(0.94, 1, TimeSpan.FromMilliseconds(850)) { EasingFunction = ease });

        PulseLine.BeginAnimation(FrameworkElement.WidthProperty,
            new DoubleAnimation(0, 210, TimeSpan.FromMilliseconds(1850))
            {
                BeginTime = TimeSpan.FromMilliseconds(260),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            });

        // The wait is fixed rather than tied to animation completion: the brand animations end at
        // 850 ms and the pulse line at 260 + 1850 = 2110 ms.
        await Task.Delay(2100);

        BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(520))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
        });
        // This matches the 520 ms fade, so the task completes once the window is fully
        // transparent.
        await Task.Delay(520);
    }
}
