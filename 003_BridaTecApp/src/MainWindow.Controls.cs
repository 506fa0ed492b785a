using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using BridaTec.App.ViewModels;
using BridaTec.Core;

namespace BridaTec.App
{
    public partial class MainWindow
    {
        private void ProcessItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Select the item under the cursor before opening the context menu so the actions apply to it
            if (sender is System.Windows.Controls.ListBoxItem item)
            {
                item.IsSelected = true;
            }

            if (FindName("ProcessInteractionContextMenu") is System.Windows.Controls.ContextMenu menu)
            {
                menu.PlacementTarget = sender as System.Windows.UIElement;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                menu.IsOpen = true;
            }
        }

        private void ProcessItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Open the detailed inspector for the selected process
            if (ProcessList.SelectedItem is ProcessNode p)
            {
                var inspector = new BridaTec.App.Views.ProcessInspectorWindow(p, _telemetry, _process)
                {
                    Owner = this
                };
                inspector.ShowDialog();
            }
        }

        private void ProcessSelectionCheck_Changed(object sender, RoutedEventArgs e)
        {
            int count = 0;
            foreach (var item in ProcessList.Items)
            {
                if (item is ProcessNode p && p.IsUserSelected) count++;
            }
            SelectionCountText.Text = $"[{count}]";
        }
    }
}
