/*
 * Builds the whole main window in code: every named control is an internal field created by its
 * initializer, and InitializeComponent registers each under its field name, fills the combo boxes
 * with value/label pairs, wires the title bar, header and sidebar, then calls one Build method per
 * section. Those methods attach event handlers and nest controls with LayoutRow and LayoutColumn,
 * making item templates with FrameworkElementFactory where rows are data-bound. The seven section
 * panels start collapsed inside SectionContent, which shares one grid cell with DashboardContent,
 * so visibility alone decides which content shows. A WPF element can have only one parent, so each
 * control field may be placed in exactly one layout call.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BridaTec.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Two columns: the sidebar sits in the auto-sized column 0, and the title bar, header and
    /// content fill column 1.
    /// </summary>
    internal Grid AppRootGrid = new();
    /// <summary>
    /// A navigation button's Tag is the section name ShowSection switches on and
    /// HighlightNavigation compares against, and it also matches a key in Languages; renaming a
    /// section means changing all three.
    /// </summary>
    internal Button DashboardButton = new() { Tag = "Dashboard" };
    /// <summary>
    /// Set as its button's Content in InitializeComponent, so the label's Text can change without
    /// replacing the button's content.
    /// </summary>
    internal TextBlock NavDashboardText = new();
    internal Button PerformanceButton = new() { Tag = "Performance" };
    internal TextBlock NavPerformanceText = new();
    internal Button ProcessesButton = new() { Tag = "Processes" };
    internal TextBlock NavProcessesText = new();
    internal Button StorageButton = new() { Tag = "Storage" };
    internal TextBlock NavStorageText = new();
    internal Button NetworkButton = new() { Tag = "Network" };
    internal TextBlock NavNetworkText = new();
    internal Button UsersButton = new() { Tag = "Users" };
    internal TextBlock NavUsersText = new();
    internal Button SystemInfoButton = new() { Tag = "SystemInfo" };
    internal TextBlock NavSystemInfoText = new();
    internal Button SettingsButton = new() { Tag = "Settings" };
    internal TextBlock NavSettingsText = new();
    /// <summary>
    /// The service status indicator starts lime green at 8 by 8, beside ServiceStatusText at the
    /// foot of the sidebar.
    /// </summary>
    internal Ellipse ServiceStatusDot = new() { Width = 8, Height = 8, Fill = Brushes.LimeGreen };
    internal TextBlock ServiceStatusText = new();
    internal TextBlock GreetingText = new();
    internal TextBlock GreetingStatusText = new();
    internal TextBlock HeaderDateTimeText = new();
    /// <summary>
    /// A Border, not a Button, so clicks arrive through MouseLeftButtonDown; the transparent
    /// background, unlike a null one, lets the padding around the bell take clicks too.
    /// </summary>
    internal Border NotificationButton = new() { Padding = new Thickness(6), Background = Brushes.Transparent };
    /// <summary>
    /// Shares a Grid cell with the bell glyph, so its top-right alignment places it over the bell's
    /// corner.
    /// </summary>
    internal Ellipse NotificationDot = new() { Width = 8, Height = 8, Fill = Brushes.OrangeRed, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
    internal Border ProfileButton = new() { Padding = new Thickness(6), Background = Brushes.Transparent };
    internal TextBlock ActiveProfileText = new();
    internal Grid SectionContent = new();

    /// <summary>
    /// Every section panel starts collapsed; ShowSection makes one visible at a time.
    /// </summary>
    internal ScrollViewer PerformanceSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock CpuHeaderText = new();
    internal TextBlock PerfCpuText = new();
    internal TextBlock PerfCpuPeakText = new();
    /// <summary>
    /// Field initializers may call only static members, which is why CreateGraphPath is static;
    /// each graph is a stroked Path in its own colour.
    /// </summary>
    internal System.Windows.Shapes.Path PerfCpuGraph = CreateGraphPath(Brushes.DeepSkyBlue);
    internal TextBlock PerfCpuTempText = new();
    internal TextBlock PerfCpuClockText = new();
    internal TextBlock PerfCpuPowerText = new();
    internal TextBlock PerfGpuText = new();
    internal TextBlock PerfGpuPeakText = new();
    internal System.Windows.Shapes.Path PerfGpuGraph = CreateGraphPath(Brushes.MediumPurple);
    internal TextBlock PerfGpuTempText = new();
    internal TextBlock PerfGpuClockText = new();
    internal TextBlock PerfGpuPowerText = new();
    internal TextBlock MemoryHeaderText = new();
    internal TextBlock PerfRamText = new();
    internal TextBlock PerfRamPeakText = new();
    internal System.Windows.Shapes.Path PerfRamGraph = CreateGraphPath(Brushes.MediumSeaGreen);
    internal TextBlock PerfRamUsedText = new();
    internal TextBlock PerfRamTotalText = new();
    internal TextBlock PerfRamClockText = new();
    internal TextBlock PerfNetworkText = new();
    internal TextBlock PerfNetworkPeakText = new();
    internal System.Windows.Shapes.Path PerfNetworkGraph = CreateGraphPath(Brushes.Orange);
    internal TextBlock PerfDownloadText = new();
    internal TextBlock PerfUploadText = new();
    internal TextBlock PerfAdapterShortText = new();
    internal TextBlock PerfCpuNameText = new();
    internal TextBlock PerfGpuNameText = new();
    internal TextBlock PerfMemoryHardwareText = new();
    internal TextBlock PerfNetworkHardwareText = new();
    /// <summary>
    /// Its label is the literal "i"; BuildPerformanceSection hooks PerformanceSummaryInfo_Click to
    /// it.
    /// </summary>
    internal Button PerformanceSummaryInfoButton = new() { Content = "i" };
    internal TextBlock PerfSummaryCpuTemp = new();
    internal TextBlock PerfSummaryGpuTemp = new();
    internal TextBlock PerfSummaryRamUsed = new();

    internal ScrollViewer SettingsSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock SettingsTitleText = new();
    internal TextBlock SettingsDescriptionText = new();
    internal TextBlock MonitoringIntervalTitleText = new();
    internal TextBlock MonitoringIntervalDescriptionText = new();
    internal ComboBox PollingIntervalCombo = new();
    internal TextBlock ProcessRefreshValueText = new();
    /// <summary>
    /// The slider bounds limit what ProcessRefreshSlider_ValueChanged can receive to values from
    /// 0.5 up to 5.
    /// </summary>
    internal Slider ProcessRefreshSlider = new() { Minimum = 0.5, Maximum = 5 };
    internal TextBlock LanguageTitleText = new();
    internal TextBlock LanguageDescriptionText = new();
    internal ComboBox LanguageCombo = new();
    internal ComboBox ThemeCombo = new();
    internal Button DeleteThemeButton = new() { Content = "Delete" };
    internal TextBlock InterfaceScaleValueText = new();
    /// <summary>
    /// Bounded to 90 through 120, so InterfaceScaleSlider_ValueChanged only ever receives values in
    /// that range.
    /// </summary>
    internal Slider InterfaceScaleSlider = new() { Minimum = 90, Maximum = 120 };
    internal ComboBox StartupDisplayModeCombo = new();
    internal Button CompactHotkeyButton = new();
    internal Button OverlayHotkeyButton = new();
    internal ComboBox OverlaySizeCombo = new();
    internal CheckBox ShowCpuMetricCheck = new() { Content = "CPU" };
    internal CheckBox ShowGpuMetricCheck = new() { Content = "GPU" };
    internal CheckBox ShowRamMetricCheck = new() { Content = "RAM" };
    internal CheckBox ShowNetworkMetricCheck = new() { Content = "Network" };
    internal TextBlock FpsSupportStatusText = new();
    internal CheckBox ShowFpsCheck = new() { Content = "FPS" };
    internal CheckBox CompactAlwaysOnTopCheck = new() { Content = "Compact always on top" };
    internal CheckBox OverlayAlwaysOnTopCheck = new() { Content = "Overlay always on top" };
    internal CheckBox OverlayLockPositionCheck = new() { Content = "Lock overlay position" };
    internal CheckBox OverlayClickThroughCheck = new() { Content = "Overlay click-through" };
    internal CheckBox MiniGraphsCheck = new() { Content = "Mini graphs" };
    internal TextBlock OverlayOpacityValueText = new();
    /// <summary>
    /// Opacity is bounded to 55 through 100, so the overlay can't be set below 55 from this slider.
    /// </summary>
    internal Slider OverlayOpacitySlider = new() { Minimum = 55, Maximum = 100 };
    internal CheckBox StartWithWindowsCheck = new() { Content = "Start with Windows" };
    internal CheckBox StartMinimizedCheck = new() { Content = "Start Minimised" };
    internal CheckBox MinimizeToTrayCheck = new() { Content = "Minimize To Tray" };
    internal ComboBox CloseBehaviourCombo = new();
    internal ComboBox TemperatureUnitCombo = new();
    internal ComboBox DataRateUnitCombo = new();
    internal CheckBox HardwareAlertsCheck = new() { Content = "Hardware alerts" };
    internal TextBlock CpuAlertValueText = new();
    /// <summary>
    /// CPU and GPU alert thresholds run 60 to 100, the RAM one 50 to 100; all three share
    /// AlertSlider_ValueChanged.
    /// </summary>
    internal Slider CpuAlertSlider = new() { Minimum = 60, Maximum = 100 };
    internal TextBlock GpuAlertValueText = new();
    internal Slider GpuAlertSlider = new() { Minimum = 60, Maximum = 100 };
    internal TextBlock RamAlertValueText = new();
    internal Slider RamAlertSlider = new() { Minimum = 50, Maximum = 100 };
    internal Button TestAlertButton = new() { Content = "Test" };

    /// <summary>
    /// A Grid rather than a ScrollViewer like the other sections: a ScrollViewer would give the
    /// ListView unlimited height, so ProcessList could never scroll by itself.
    /// </summary>
    internal Grid ProcessesSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock ProcessesTitleText = new();
    internal TextBlock ProcessesDescriptionText = new();
    internal TextBox ProcessSearchBox = new();
    /// <summary>
    /// Laid over ProcessSearchBox in one grid cell; with hit testing off, clicks on the hint text
    /// fall through to the box beneath.
    /// </summary>
    internal TextBlock ProcessSearchPlaceholder = new() { IsHitTestVisible = false, Foreground = Brushes.Gray };
    internal TextBlock CpuThresholdLabel = new();
    internal ComboBox ProcessThresholdCombo = new();
    internal Button RefreshProcessesButton = new() { Content = "Refresh" };
    internal Button EndSelectedProcessesButton = new() { Content = "End" };
    internal Button ProcessSortNameButton = new();
    internal TextBlock ProcessHeaderText = new();
    internal TextBlock ProcessSortNameArrow = new();
    internal TextBlock ProcessCountText = new();
    internal Button ProcessSortCpuButton = new();
    internal TextBlock ProcessSortCpuArrow = new();
    internal Button ProcessSortMemoryButton = new();
    internal TextBlock ProcessSortMemoryArrow = new();
    internal Button ProcessSortThreadsButton = new();
    internal TextBlock ThreadsHeaderText = new();
    internal TextBlock ProcessSortThreadsArrow = new();
    /// <summary>
    /// Rows are ProcessRow items shown through the GridView built in BuildProcessesSection.
    /// </summary>
    internal ListView ProcessList = new();

    internal ScrollViewer StorageSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock StorageDriveCountText = new();
    internal TextBlock StorageTotalCapacityText = new();
    internal TextBlock StorageTotalFreeText = new();
    internal ItemsControl StorageDriveList = new();
    /// <summary>
    /// Has no child or content here; it is stacked under StorageDriveList in the storage column.
    /// </summary>
    internal Border StorageEmptyState = new();

    internal ScrollViewer NetworkSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock NetworkDownloadText = new();
    internal TextBlock NetworkDownloadPeakText = new();
    internal TextBlock NetworkUploadText = new();
    internal TextBlock NetworkUploadPeakText = new();
    internal TextBlock NetworkAdapterNameText = new();
    internal TextBlock NetworkAdapterDescriptionText = new();
    internal TextBlock NetworkTypeText = new();
    internal TextBlock NetworkLinkSpeedText = new();
    internal TextBlock NetworkIpv4Text = new();
    internal TextBlock NetworkGatewayText = new();
    internal TextBlock NetworkDnsText = new();
    internal TextBlock NetworkTotalReceivedText = new();
    internal TextBlock NetworkTotalSentText = new();
    internal TextBlock NetworkSessionDownloadPeakText = new();
    internal TextBlock NetworkSessionUploadPeakText = new();

    internal ScrollViewer UsersSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock UsersRefreshStatusText = new();
    internal Button RefreshUsersButton = new() { Content = "Refresh" };
    internal TextBlock UsersCountText = new();
    internal TextBlock UsersProcessCountText = new();
    internal TextBlock UsersMemoryText = new();
    internal ItemsControl UsersList = new();
    internal Border UsersEmptyState = new();

    internal ScrollViewer SystemInfoSection = new() { Visibility = Visibility.Collapsed };
    internal TextBlock SiComputerText = new();
    internal TextBlock SiWindowsText = new();
    internal TextBlock SiBuildText = new();
    internal TextBlock SiUptimeText = new();
    /// <summary>
    /// The five hardware-name fields are TextBoxes, unlike their neighbours, and all five get
    /// HardwareText_PreviewMouseRightButtonDown in BuildSystemInfoSection.
    /// </summary>
    internal TextBox SiBoardText = new();
    internal TextBlock SiBiosVendorText = new();
    internal TextBlock SiBiosVersionText = new();
    internal TextBox SiCpuNameText = new();
    internal TextBlock SiCpuCoresText = new();
    internal TextBlock SiCpuClockText = new();
    internal TextBox SiGpuNameText = new();
    internal TextBlock SiGpuVramText = new();
    internal TextBlock SiGpuClockText = new();
    internal TextBox SiRamTotalText = new();
    internal TextBlock SiRamUsedText = new();
    internal TextBlock SiRamClockText = new();
    internal TextBox SiNetworkAdapterText = new();
    internal TextBlock SiNetworkTypeText = new();
    internal TextBlock SiNetworkSpeedText = new();
    internal ItemsControl SiStorageList = new();

    /// <summary>
    /// Not in SectionContent and not collapsed at start: it overlays SectionContent in one Grid, so
    /// the dashboard is what shows first.
    /// </summary>
    internal Grid DashboardContent = new();
    internal TextBlock CpuUsageTop = new();
    internal System.Windows.Shapes.Path CpuSparklinePath = CreateGraphPath(Brushes.DeepSkyBlue);
    internal TextBlock CpuTempTop = new();
    internal TextBlock CpuClockTop = new();
    internal TextBlock GpuUsageTop = new();
    internal System.Windows.Shapes.Path GpuSparklinePath = CreateGraphPath(Brushes.MediumPurple);
    internal TextBlock GpuTempTop = new();
    internal TextBlock GpuClockTop = new();
    internal TextBlock RamUsageTop = new();
    internal System.Windows.Shapes.Path RamSparklinePath = CreateGraphPath(Brushes.MediumSeaGreen);
    internal TextBlock RamUsedTop = new();
    internal TextBlock StorageUsageTop = new();
    internal System.Windows.Shapes.Path StorageSparklinePath = CreateGraphPath(Brushes.Goldenrod);
    /// <summary>
    /// A thin bar between the storage sparkline and the capacity text; its Minimum and Maximum keep
    /// ProgressBar's defaults of 0 and 100.
    /// </summary>
    internal ProgressBar StorageUsageBar = new() { Height = 6 };
    internal TextBlock StorageCapacityTop = new();
    /// <summary>
    /// Tags are the range in seconds, matching the labels: "300" is 5 min and "3600" is 60 min.
    /// </summary>
    internal ComboBox ActivityRangeCombo = new();
    internal TextBlock NetworkScaleText = new();
    /// <summary>
    /// The four activity paths are layered in one 190-high Grid in BuildDashboardContent, drawn in
    /// the same colours as the sparklines above.
    /// </summary>
    internal System.Windows.Shapes.Path CpuActivityPath = CreateGraphPath(Brushes.DeepSkyBlue);
    internal System.Windows.Shapes.Path GpuActivityPath = CreateGraphPath(Brushes.MediumPurple);
    internal System.Windows.Shapes.Path RamActivityPath = CreateGraphPath(Brushes.MediumSeaGreen);
    internal System.Windows.Shapes.Path NetworkActivityPath = CreateGraphPath(Brushes.Orange);
    /// <summary>
    /// Six labels set in one row under the activity graph.
    /// </summary>
    internal TextBlock ActivityTime0 = new();
    internal TextBlock ActivityTime1 = new();
    internal TextBlock ActivityTime2 = new();
    internal TextBlock ActivityTime3 = new();
    internal TextBlock ActivityTime4 = new();
    internal TextBlock ActivityTime5 = new();
    /// <summary>
    /// The toggles start checked in their initializers, before BuildDashboardContent attaches
    /// Checked and Unchecked, so the starting state raises no ActivitySeriesToggle_Changed.
    /// </summary>
    internal CheckBox CpuActivityToggle = new() { Content = "CPU", IsChecked = true };
    internal CheckBox GpuActivityToggle = new() { Content = "GPU", IsChecked = true };
    internal CheckBox RamActivityToggle = new() { Content = "RAM", IsChecked = true };
    internal CheckBox NetworkActivityToggle = new() { Content = "Network", IsChecked = true };
    internal TextBlock CpuUsageDetail = new();
    internal TextBlock CpuTempDetail = new();
    internal TextBlock CpuClockDetail = new();
    internal TextBlock CpuCoresDetail = new();
    internal TextBlock CpuPowerDetail = new();
    internal TextBlock GpuUsageDetail = new();
    internal TextBlock GpuTempDetail = new();
    internal TextBlock GpuClockDetail = new();
    internal TextBlock GpuVramDetail = new();
    internal TextBlock GpuPowerDetail = new();
    internal TextBlock RamUsageDetail = new();
    internal TextBlock RamUsedDetail = new();
    internal TextBlock RamTotalDetail = new();
    internal TextBlock RamClockDetail = new();
    internal TextBlock RamMemoryTypeDetail = new();
    internal TextBlock NetDownloadDetail = new();
    internal TextBlock NetUploadDetail = new();
    internal TextBlock NetTotalDownDetail = new();
    internal TextBlock NetTotalUpDetail = new();
    internal TextBlock NetLatencyDetail = new();
    internal TextBlock BottomOsNameText = new();
    internal TextBlock BottomOsVersionText = new();
    internal TextBlock BottomMotherboardText = new();
    internal TextBlock BottomCpuNameText = new();
    internal TextBlock BottomCpuDetailsText = new();
    internal TextBlock BottomGpuNameText = new();
    internal TextBlock BottomGpuVramText = new();
    internal TextBlock BottomUptimeText = new();

    /// <summary>
    /// Order matters: names are registered before any control is used, and the combos are filled
    /// before the Build methods attach SelectionChanged, so adding items and setting
    /// ProcessThresholdCombo to index 0 raise no handler calls. Only internal instance fields that
    /// are FrameworkElements get registered, so a new control must be internal to be found by name.
    /// WindowStyle None drops the system frame; the title bar's drag area and its minimise,
    /// maximise and close buttons stand in for it. Every combo except ActivityRangeCombo gets
    /// ComboBox_PreviewMouseWheel.
    /// </summary>
    private void InitializeComponent()
    {
        WindowStyle = WindowStyle.None;
        SetThemeResource(this, BackgroundProperty, "WindowBackground");
        SetThemeResource(this, ForegroundProperty, "TextPrimary");

        // The code finds these controls with FindName, as it would in a XAML window.
        NameScope.SetNameScope(this, new NameScope());
        foreach (var field in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.IsAssembly && field.GetValue(this) is FrameworkElement element)
            {
                RegisterName(field.Name, element);
            }
        }

        AddComboItems(PollingIntervalCombo, ("0.5", "0.5 s"), ("1", "1 s"), ("2", "2 s"), ("3", "3 s"), ("5", "5 s"));
        AddComboItems(LanguageCombo, ("en-GB", "English (UK)"), ("pl-PL", "Polski"));
        AddComboItems(ThemeCombo, ("Blue", "Blue"), ("Purple", "Purple"), ("Green", "Green"), ("Yellow", "Yellow"), ("Cyberpunk", "Cyberpunk"), ("CustomEditor", "Custom"));
        AddComboItems(StartupDisplayModeCombo, ("Normal", "Normal"), ("Compact", "Compact Mode"), ("Overlay", "Overlay Mode"), ("Remember", "Remember Last Mode"));
        AddComboItems(OverlaySizeCombo, ("Small", "Small"), ("Normal", "Normal"), ("Big", "Big"));
        AddComboItems(CloseBehaviourCombo, ("Exit", "Exit"), ("Tray", "Minimise To Tray"));
        AddComboItems(TemperatureUnitCombo, ("C", "°C"), ("F", "°F"));
        AddComboItems(DataRateUnitCombo, ("Auto", "Auto"), ("KB", "KB/s"), ("MB", "MB/s"));
        AddComboItems(ProcessThresholdCombo, ("0", "All"), ("1", "> 1%"), ("5", "> 5%"), ("10", "> 10%"), ("25", "> 25%"));
        ProcessThresholdCombo.SelectedIndex = 0;
        AddComboItems(ActivityRangeCombo, ("60", "1 min"), ("300", "5 min"), ("900", "15 min"), ("1800", "30 min"), ("3600", "60 min"));

        var navigationButtons = new (Button Button, TextBlock Label)[]
        {
            (DashboardButton, NavDashboardText),
            (PerformanceButton, NavPerformanceText),
            (ProcessesButton, NavProcessesText),
            (StorageButton, NavStorageText),
            (NetworkButton, NavNetworkText),
            (UsersButton, NavUsersText),
            (SystemInfoButton, NavSystemInfoText),
            (SettingsButton, NavSettingsText),
        };
        foreach (var (button, label) in navigationButtons)
        {
            button.Content = label;
            button.Click += NavigationButton_Click;
        }

        var dragArea = new Border { Background = Brushes.Transparent, MinHeight = 32 };
        dragArea.MouseLeftButtonDown += MainWindowDragArea_MouseLeftButtonDown;
        var minimizeButton = new Button { Content = "_" };
        minimizeButton.Click += MinimizeButton_Click;
        var maximizeButton = new Button { Content = "□" };
        maximizeButton.Click += MaximizeButton_Click;
        var closeButton = new Button { Content = "✕" };
        closeButton.Click += CloseButton_Click;
        var windowButtons = LayoutRow(minimizeButton, maximizeButton, closeButton);
        DockPanel.SetDock(windowButtons, Dock.Right);
        var titleBar = new DockPanel();
        titleBar.Children.Add(windowButtons);
        titleBar.Children.Add(dragArea);

        NotificationButton.Child = new Grid { Children = { new TextBlock { Text = "🔔", FontSize = 16 }, NotificationDot } };
        NotificationButton.MouseLeftButtonDown += NotificationButton_MouseLeftButtonDown;
        ProfileButton.Child = ActiveProfileText;
        ProfileButton.MouseLeftButtonDown += ProfileButton_MouseLeftButtonDown;
        var header = LayoutRow(LayoutColumn(GreetingText, GreetingStatusText), HeaderDateTimeText, NotificationButton, ProfileButton);

        foreach (var combo in new[] { PollingIntervalCombo, LanguageCombo, ThemeCombo, StartupDisplayModeCombo, OverlaySizeCombo, CloseBehaviourCombo, TemperatureUnitCombo, DataRateUnitCombo, ProcessThresholdCombo })
        {
            combo.PreviewMouseWheel += ComboBox_PreviewMouseWheel;
        }

        BuildPerformanceSection();
        BuildSettingsSection();
        BuildProcessesSection();
        BuildStorageSection();
        BuildNetworkSection();
        BuildUsersSection();
        BuildSystemInfoSection();
        BuildDashboardContent();

        SectionContent.Children.Add(PerformanceSection);
        SectionContent.Children.Add(SettingsSection);
        SectionContent.Children.Add(ProcessesSection);
        SectionContent.Children.Add(StorageSection);
        SectionContent.Children.Add(NetworkSection);
        SectionContent.Children.Add(UsersSection);
        SectionContent.Children.Add(SystemInfoSection);

        var sidebar = LayoutColumn(
            DashboardButton, PerformanceButton, ProcessesButton, StorageButton,
            NetworkButton, UsersButton, SystemInfoButton, SettingsButton,
            LayoutRow(ServiceStatusDot, ServiceStatusText));
        SetThemeResource(sidebar, Panel.BackgroundProperty, "SidebarBackground");

        var main = new DockPanel();
        DockPanel.SetDock(titleBar, Dock.Top);
        DockPanel.SetDock(header, Dock.Top);
        main.Children.Add(titleBar);
        main.Children.Add(header);
        main.Children.Add(new Grid { Children = { SectionContent, DashboardContent } });

        AppRootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        AppRootGrid.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(main, 1);
        AppRootGrid.Children.Add(sidebar);
        AppRootGrid.Children.Add(main);

        Content = AppRootGrid;
    }

    /// <summary>
    /// Stacks six groups in one column: CPU, GPU, memory and network each as a value-and-peak row,
    /// a graph and a detail row, then the four hardware names, then the summary block headed by its
    /// info button. Only the CPU and memory groups have header texts.
    /// </summary>
    private void BuildPerformanceSection()
    {
        PerformanceSummaryInfoButton.Click += PerformanceSummaryInfo_Click;

        PerformanceSection.Content = LayoutColumn(
            LayoutColumn(CpuHeaderText, LayoutRow(PerfCpuText, PerfCpuPeakText), PerfCpuGraph, LayoutRow(PerfCpuTempText, PerfCpuClockText, PerfCpuPowerText)),
            LayoutColumn(LayoutRow(PerfGpuText, PerfGpuPeakText), PerfGpuGraph, LayoutRow(PerfGpuTempText, PerfGpuClockText, PerfGpuPowerText)),
            LayoutColumn(MemoryHeaderText, LayoutRow(PerfRamText, PerfRamPeakText), PerfRamGraph, LayoutRow(PerfRamUsedText, PerfRamTotalText, PerfRamClockText)),
            LayoutColumn(LayoutRow(PerfNetworkText, PerfNetworkPeakText), PerfNetworkGraph, LayoutRow(PerfDownloadText, PerfUploadText, PerfAdapterShortText)),
            LayoutColumn(PerfCpuNameText, PerfGpuNameText, PerfMemoryHardwareText, PerfNetworkHardwareText),
            LayoutColumn(PerformanceSummaryInfoButton, PerfSummaryCpuTemp, PerfSummaryGpuTemp, PerfSummaryRamUsed));
    }

    /// <summary>
    /// Attaches every settings handler, then stacks all controls in one column in argument order.
    /// Several controls share one handler: six combos go to SimpleComboSetting_SelectionChanged,
    /// ten checkboxes to DisplayModeSetting_Click, three to SimpleSettingCheck_Click and three
    /// sliders to AlertSlider_ValueChanged, so each shared handler has only its sender to tell them
    /// apart.
    /// </summary>
    private void BuildSettingsSection()
    {
        // The info, open-mode and clear-hotkey buttons are locals, not fields, so they are not
        // registered by name and exist only inside this layout.
        var monitoringIntervalInfoButton = new Button { Content = "?" };
        monitoringIntervalInfoButton.Click += MonitoringIntervalInfo_Click;
        PollingIntervalCombo.SelectionChanged += PollingIntervalCombo_SelectionChanged;
        ProcessRefreshSlider.ValueChanged += ProcessRefreshSlider_ValueChanged;
        LanguageCombo.SelectionChanged += LanguageCombo_SelectionChanged;
        DeleteThemeButton.Click += DeleteThemeButton_Click;
        InterfaceScaleSlider.ValueChanged += InterfaceScaleSlider_ValueChanged;

        var openCompactModeButton = new Button { Content = "Compact" };
        openCompactModeButton.Click += OpenCompactModeButton_Click;
        var openOverlayModeButton = new Button { Content = "Overlay" };
        openOverlayModeButton.Click += OpenOverlayModeButton_Click;

        CompactHotkeyButton.Click += CompactHotkeyButton_Click;
        var clearCompactHotkeyButton = new Button { Content = "✕" };
        clearCompactHotkeyButton.Click += ClearCompactHotkeyButton_Click;
        OverlayHotkeyButton.Click += OverlayHotkeyButton_Click;
        var clearOverlayHotkeyButton = new Button { Content = "✕" };
        clearOverlayHotkeyButton.Click += ClearOverlayHotkeyButton_Click;

        OverlayOpacitySlider.ValueChanged += OverlayOpacitySlider_ValueChanged;
        // Checkboxes here use Click, which WPF raises for user toggles but not when code sets
        // IsChecked, so code that sets IsChecked does not re-enter these handlers.
        StartWithWindowsCheck.Click += StartWithWindowsCheck_Click;
        TestAlertButton.Click += TestAlertButton_Click;

        foreach (var combo in new[] { ThemeCombo, StartupDisplayModeCombo, OverlaySizeCombo, CloseBehaviourCombo, TemperatureUnitCombo, DataRateUnitCombo })
        {
            combo.SelectionChanged += SimpleComboSetting_SelectionChanged;
        }

        foreach (var check in new[] { ShowCpuMetricCheck, ShowGpuMetricCheck, ShowRamMetricCheck, ShowNetworkMetricCheck, ShowFpsCheck, CompactAlwaysOnTopCheck, OverlayAlwaysOnTopCheck, OverlayLockPositionCheck, OverlayClickThroughCheck, MiniGraphsCheck })
        {
            check.Click += DisplayModeSetting_Click;
        }

        foreach (var check in new[] { StartMinimizedCheck, MinimizeToTrayCheck, HardwareAlertsCheck })
        {
            check.Click += SimpleSettingCheck_Click;
        }

        foreach (var slider in new[] { CpuAlertSlider, GpuAlertSlider, RamAlertSlider })
        {
            slider.ValueChanged += AlertSlider_ValueChanged;
        }

        SettingsSection.Content = LayoutColumn(
            SettingsTitleText,
            SettingsDescriptionText,
            LayoutRow(MonitoringIntervalTitleText, monitoringIntervalInfoButton),
            MonitoringIntervalDescriptionText,
            PollingIntervalCombo,
            ProcessRefreshValueText,
            ProcessRefreshSlider,
            LanguageTitleText,
            LanguageDescriptionText,
            LanguageCombo,
            LayoutRow(ThemeCombo, DeleteThemeButton),
            InterfaceScaleValueText,
            InterfaceScaleSlider,
            LayoutRow(openCompactModeButton, openOverlayModeButton),
            StartupDisplayModeCombo,
            LayoutRow(CompactHotkeyButton, clearCompactHotkeyButton),
            LayoutRow(OverlayHotkeyButton, clearOverlayHotkeyButton),
            OverlaySizeCombo,
            LayoutRow(ShowCpuMetricCheck, ShowGpuMetricCheck, ShowRamMetricCheck, ShowNetworkMetricCheck),
            FpsSupportStatusText,
            ShowFpsCheck,
            CompactAlwaysOnTopCheck,
            OverlayAlwaysOnTopCheck,
            OverlayLockPositionCheck,
            OverlayClickThroughCheck,
            MiniGraphsCheck,
            OverlayOpacityValueText,
            OverlayOpacitySlider,
            StartWithWindowsCheck,
            StartMinimizedCheck,
            MinimizeToTrayCheck,
            CloseBehaviourCombo,
            TemperatureUnitCombo,
            DataRateUnitCombo,
            HardwareAlertsCheck,
            CpuAlertValueText,
            CpuAlertSlider,
            GpuAlertValueText,
            GpuAlertSlider,
            RamAlertValueText,
            RamAlertSlider,
            TestAlertButton);
    }

    /// <summary>
    /// Builds the process view: a toolbar and sort header docked on top, with the ListView filling
    /// the rest. Filter, refresh, end and sort controls get their handlers, and each row is a
    /// ProcessRow shown through a GridView with a checkbox column.
    /// </summary>
    private void BuildProcessesSection()
    {
        ProcessSearchBox.TextChanged += ProcessSearchBox_TextChanged;
        ProcessThresholdCombo.SelectionChanged += ProcessThresholdCombo_SelectionChanged;
        RefreshProcessesButton.Click += RefreshProcessesButton_Click;
        EndSelectedProcessesButton.Click += EndSelectedProcessesButton_Click;

        // All four sort buttons share ProcessSortHeader_Click, so their Tag strings are what set
        // them apart.
        ProcessSortNameButton.Tag = "Name";
        ProcessSortCpuButton.Tag = "Cpu";
        ProcessSortMemoryButton.Tag = "Memory";
        ProcessSortThreadsButton.Tag = "Threads";
        // The name header also carries ProcessCountText, so the count sits inside the clickable
        // sort button.
        ProcessSortNameButton.Content = LayoutRow(ProcessHeaderText, ProcessSortNameArrow, ProcessCountText);
        ProcessSortCpuButton.Content = LayoutRow(new TextBlock { Text = "CPU" }, ProcessSortCpuArrow);
        ProcessSortMemoryButton.Content = LayoutRow(new TextBlock { Text = "RAM" }, ProcessSortMemoryArrow);
        ProcessSortThreadsButton.Content = LayoutRow(ThreadsHeaderText, ProcessSortThreadsArrow);
        foreach (var sortButton in new[] { ProcessSortNameButton, ProcessSortCpuButton, ProcessSortMemoryButton, ProcessSortThreadsButton })
        {
            sortButton.Click += ProcessSortHeader_Click;
        }

        // TextBox and placeholder share the grid's single cell; the placeholder is added second,
        // so it draws on top.
        var searchField = new Grid { MinWidth = 200 };
        searchField.Children.Add(ProcessSearchBox);
        searchField.Children.Add(ProcessSearchPlaceholder);

        var top = LayoutColumn(
            ProcessesTitleText,
            ProcessesDescriptionText,
            LayoutRow(searchField, CpuThresholdLabel, ProcessThresholdCombo, RefreshProcessesButton, EndSelectedProcessesButton),
            LayoutRow(ProcessSortNameButton, ProcessSortCpuButton, ProcessSortMemoryButton, ProcessSortThreadsButton));
        DockPanel.SetDock(top, Dock.Top);

        // The checkbox cell is built from a factory, so each row gets its own instance.
        var selectCheck = new FrameworkElementFactory(typeof(CheckBox));
        // TwoWay writes each tick back to the row's IsChecked, so the selection lives on the
        // ProcessRow rather than in the control.
        selectCheck.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(ProcessRow.IsChecked)) { Mode = BindingMode.TwoWay });
        // ToggleButton.Click fires only for user clicks, so bound updates to IsChecked do not call
        // ProcessSelectionCheck_Changed.
        selectCheck.AddHandler(ToggleButton.ClickEvent, new RoutedEventHandler(ProcessSelectionCheck_Changed));
        // Row events go through an ItemContainerStyle so every generated ListViewItem gets the
        // right-click and double-click handlers.
        var rowStyle = new Style(typeof(ListViewItem));
        rowStyle.Setters.Add(new EventSetter(PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(ProcessItem_PreviewMouseRightButtonDown)));
        rowStyle.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(ProcessItem_MouseDoubleClick)));
        ProcessList.ItemContainerStyle = rowStyle;
        ProcessList.View = new GridView
        {
            Columns =
            {
                new GridViewColumn { CellTemplate = new DataTemplate { VisualTree = selectCheck } },
                new GridViewColumn { Header = "Name", Width = 240, DisplayMemberBinding = new Binding(nameof(ProcessRow.Name)) },
                new GridViewColumn { Header = "PID", DisplayMemberBinding = new Binding(nameof(ProcessRow.Pid)) },
                new GridViewColumn { Header = "CPU", DisplayMemberBinding = new Binding(nameof(ProcessRow.Cpu)) { StringFormat = "{0:0.#}%" } },
                new GridViewColumn { Header = "RAM", DisplayMemberBinding = new Binding(nameof(ProcessRow.MemoryMb)) { StringFormat = "{0:0.#} MB" } },
                new GridViewColumn { Header = "Threads", DisplayMemberBinding = new Binding(nameof(ProcessRow.Threads)) },
            }
        };

        // In a DockPanel the last child fills the remaining space, so ProcessList gets whatever
        // height the top block leaves.
        var layout = new DockPanel();
        layout.Children.Add(top);
        layout.Children.Add(ProcessList);
        ProcessesSection.Children.Add(layout);
    }

    /// <summary>
    /// Each drive is a text row of five bound properties over a bar whose width comes from the
    /// row's BarWidth; refresh and optimise buttons sit above the totals.
    /// </summary>
    private void BuildStorageSection()
    {
        var refreshStorageButton = new Button { Content = "Refresh" };
        refreshStorageButton.Click += RefreshStorageButton_Click;
        var optimizeDrivesButton = new Button { Content = "Optimize" };
        optimizeDrivesButton.Click += OptimizeDrivesButton_Click;

        var driveBar = new FrameworkElementFactory(typeof(Rectangle));
        driveBar.SetBinding(WidthProperty, new Binding(nameof(StorageDriveRow.BarWidth)));
        // The value must be the double 6.0: SetValue on a factory does no conversion, and a boxed
        // int for a double property throws.
        driveBar.SetValue(HeightProperty, 6.0);
        // Left alignment keeps a bar with a set Width at the left edge; the default Stretch would
        // centre it in the row.
        driveBar.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        // A resource reference, so the bar recolours when the Accent entry in application
        // resources is replaced, as ApplyThemePalette does.
        driveBar.SetResourceReference(Shape.FillProperty, "Accent");
        var driveRow = new FrameworkElementFactory(typeof(StackPanel));
        driveRow.AppendChild(TextRowFactory(nameof(StorageDriveRow.DisplayName), nameof(StorageDriveRow.Details), nameof(StorageDriveRow.UsageText), nameof(StorageDriveRow.PercentText), nameof(StorageDriveRow.FreeText)));
        driveRow.AppendChild(driveBar);
        StorageDriveList.ItemTemplate = new DataTemplate { VisualTree = driveRow };

        StorageSection.Content = LayoutColumn(
            LayoutRow(refreshStorageButton, optimizeDrivesButton),
            LayoutRow(StorageDriveCountText, StorageTotalCapacityText, StorageTotalFreeText),
            StorageDriveList,
            StorageEmptyState);
    }

    /// <summary>
    /// A refresh button over the live download and upload figures, each with its peak, followed by
    /// adapter details and session totals in one column.
    /// </summary>
    private void BuildNetworkSection()
    {
        var refreshNetworkButton = new Button { Content = "Refresh" };
        refreshNetworkButton.Click += RefreshNetworkButton_Click;

        NetworkSection.Content = LayoutColumn(
            refreshNetworkButton,
            LayoutRow(LayoutColumn(NetworkDownloadText, NetworkDownloadPeakText), LayoutColumn(NetworkUploadText, NetworkUploadPeakText)),
            NetworkAdapterNameText,
            NetworkAdapterDescriptionText,
            NetworkTypeText,
            NetworkLinkSpeedText,
            NetworkIpv4Text,
            NetworkGatewayText,
            NetworkDnsText,
            NetworkTotalReceivedText,
            NetworkTotalSentText,
            NetworkSessionDownloadPeakText,
            NetworkSessionUploadPeakText);
    }

    /// <summary>
    /// Each user row shows four bound properties, with that user's processes listed beneath it.
    /// </summary>
    private void BuildUsersSection()
    {
        RefreshUsersButton.Click += RefreshUsersButton_Click;

        var processRows = new FrameworkElementFactory(typeof(ItemsControl));
        // Binds the inner list to the user item's Processes; each entry in it is shown with the
        // UserProcessRow properties.
        processRows.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(UserRow.Processes)));
        processRows.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = TextRowFactory(nameof(UserProcessRow.Name), nameof(UserProcessRow.Pid), nameof(UserProcessRow.MemoryText), nameof(UserProcessRow.Threads)) });
        // Indents a user's process list by 16 and leaves 8 below it before the next user.
        processRows.SetValue(MarginProperty, new Thickness(16, 0, 0, 8));
        var userRow = new FrameworkElementFactory(typeof(StackPanel));
        userRow.AppendChild(TextRowFactory(nameof(UserRow.UserName), nameof(UserRow.StatusText), nameof(UserRow.ProcessCount), nameof(UserRow.MemoryText)));
        userRow.AppendChild(processRows);
        UsersList.ItemTemplate = new DataTemplate { VisualTree = userRow };

        UsersSection.Content = LayoutColumn(
            LayoutRow(UsersRefreshStatusText, RefreshUsersButton),
            LayoutRow(UsersCountText, UsersProcessCountText, UsersMemoryText),
            UsersList,
            UsersEmptyState);
    }

    /// <summary>
    /// Adds copy and external-tool buttons above the grouped hardware fields, plus a drive list
    /// using SystemInfoDriveRow properties.
    /// </summary>
    private void BuildSystemInfoSection()
    {
        var copySystemInfoButton = new Button { Content = "Copy" };
        copySystemInfoButton.Click += CopySystemInfoButton_Click;
        var openMsInfoButton = new Button { Content = "System Information" };
        openMsInfoButton.Click += OpenMsInfoButton_Click;
        var openDeviceManagerButton = new Button { Content = "Device Manager" };
        openDeviceManagerButton.Click += OpenDeviceManagerButton_Click;

        // A preview event, so the handler runs before the TextBox's own right-button handling.
        foreach (var hardwareText in new[] { SiBoardText, SiCpuNameText, SiGpuNameText, SiRamTotalText, SiNetworkAdapterText })
        {
            hardwareText.PreviewMouseRightButtonDown += HardwareText_PreviewMouseRightButtonDown;
        }

        SiStorageList.ItemTemplate = new DataTemplate { VisualTree = TextRowFactory(nameof(SystemInfoDriveRow.Name), nameof(SystemInfoDriveRow.Details), nameof(SystemInfoDriveRow.Capacity)) };

        SystemInfoSection.Content = LayoutColumn(
            LayoutRow(copySystemInfoButton, openMsInfoButton, openDeviceManagerButton),
            LayoutColumn(SiComputerText, SiWindowsText, SiBuildText, SiUptimeText),
            LayoutColumn(SiBoardText, SiBiosVendorText, SiBiosVersionText),
            LayoutColumn(SiCpuNameText, SiCpuCoresText, SiCpuClockText),
            LayoutColumn(SiGpuNameText, SiGpuVramText, SiGpuClockText),
            LayoutColumn(SiRamTotalText, SiRamUsedText, SiRamClockText),
            LayoutColumn(SiNetworkAdapterText, SiNetworkTypeText, SiNetworkSpeedText),
            SiStorageList);
    }

    /// <summary>
    /// Lays out the dashboard: four summary columns, the range picker, the layered activity graph
    /// with its time labels and series toggles, four detail columns, and a bottom row of system
    /// facts.
    /// </summary>
    private void BuildDashboardContent()
    {
        ActivityRangeCombo.SelectionChanged += ActivityRangeCombo_SelectionChanged;
        foreach (var toggle in new[] { CpuActivityToggle, GpuActivityToggle, RamActivityToggle, NetworkActivityToggle })
        {
            // Checked and Unchecked both go to one handler, so it runs on every change of any
            // series toggle.
            toggle.Checked += ActivitySeriesToggle_Changed;
            toggle.Unchecked += ActivitySeriesToggle_Changed;
        }

        // All four paths share the Grid's single cell, so the series draw over each other on the
        // same 190-high area.
        var activityGraph = new Grid { Height = 190 };
        activityGraph.Children.Add(CpuActivityPath);
        activityGraph.Children.Add(GpuActivityPath);
        activityGraph.Children.Add(RamActivityPath);
        activityGraph.Children.Add(NetworkActivityPath);

        // Rows nest through LayoutRow, so each summary and detail column gets RowGap on its right.
        DashboardContent.Children.Add(LayoutColumn(
            LayoutRow(
                LayoutColumn(CpuUsageTop, CpuSparklinePath, CpuTempTop, CpuClockTop),
                LayoutColumn(GpuUsageTop, GpuSparklinePath, GpuTempTop, GpuClockTop),
                LayoutColumn(RamUsageTop, RamSparklinePath, RamUsedTop),
                LayoutColumn(StorageUsageTop, StorageSparklinePath, StorageUsageBar, StorageCapacityTop)),
            LayoutRow(ActivityRangeCombo, NetworkScaleText),
            activityGraph,
            LayoutRow(ActivityTime0, ActivityTime1, ActivityTime2, ActivityTime3, ActivityTime4, ActivityTime5),
            LayoutRow(CpuActivityToggle, GpuActivityToggle, RamActivityToggle, NetworkActivityToggle),
            LayoutRow(
                LayoutColumn(CpuUsageDetail, CpuTempDetail, CpuClockDetail, CpuCoresDetail, CpuPowerDetail),
                LayoutColumn(GpuUsageDetail, GpuTempDetail, GpuClockDetail, GpuVramDetail, GpuPowerDetail),
                LayoutColumn(RamUsageDetail, RamUsedDetail, RamTotalDetail, RamClockDetail, RamMemoryTypeDetail),
                LayoutColumn(NetDownloadDetail, NetUploadDetail, NetTotalDownDetail, NetTotalUpDetail, NetLatencyDetail)),
            LayoutRow(
                LayoutColumn(BottomOsNameText, BottomOsVersionText),
                BottomMotherboardText,
                LayoutColumn(BottomCpuNameText, BottomCpuDetailsText),
                LayoutColumn(BottomGpuNameText, BottomGpuVramText),
                BottomUptimeText)));
    }

    /// <summary>
    /// Each item's Tag holds the stable value that code reads back, and its Content holds the
    /// displayed text; items keep argument order, so index 0 is the first pair.
    /// </summary>
    private static void AddComboItems(ComboBox combo, params (string Tag, string Text)[] items)
    {
        foreach (var (tag, text) in items)
        {
            combo.Items.Add(new ComboBoxItem { Tag = tag, Content = text });
        }
    }

    /// <summary>
    /// No Fill is set, so only the 1.5-wide stroke of the path's geometry shows.
    /// </summary>
    private static System.Windows.Shapes.Path CreateGraphPath(Brush stroke) => new() { Stroke = stroke, StrokeThickness = 1.5 };

    /// <summary>
    /// Vertical panel; its children keep their own margins.
    /// </summary>
    private static StackPanel LayoutColumn(params UIElement[] children) => CreateStackPanel(Orientation.Vertical, children);

    /// <summary>
    /// Horizontal panel; each FrameworkElement child is given RowGap as its margin.
    /// </summary>
    private static StackPanel LayoutRow(params UIElement[] children) => CreateStackPanel(Orientation.Horizontal, children);

    // The children of a row stand this far apart.
    private static readonly Thickness RowGap = new(0, 0, 12, 0);

    /// <summary>
    /// For rows, any margin a child already had is replaced with RowGap, the last child included:
    /// LayoutRow(a, b) leaves 12 to the right of both a and b. Column children are added untouched.
    /// A child that already has a parent makes Children.Add throw.
    /// </summary>
    private static StackPanel CreateStackPanel(Orientation orientation, UIElement[] children)
    {
        var panel = new StackPanel { Orientation = orientation };
        foreach (var child in children)
        {
            if (orientation == Orientation.Horizontal && child is FrameworkElement element)
            {
                element.Margin = RowGap;
            }

            panel.Children.Add(child);
        }

        return panel;
    }

    // A row template built in code, as the process list's columns are: one text cell for each property, a row gap apart.
    private static FrameworkElementFactory TextRowFactory(params string[] properties)
    {
        // Cells are made per item from this factory; each binding path names a property on the
        // item's DataContext.
        var row = new FrameworkElementFactory(typeof(StackPanel));
        row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        foreach (var property in properties)
        {
            var cell = new FrameworkElementFactory(typeof(TextBlock));
            cell.SetBinding(TextBlock.TextProperty, new Binding(property));
            cell.SetValue(MarginProperty, RowGap);
            row.AppendChild(cell);
        }

        return row;
    }
}
