#nullable enable
using System.Windows.Controls;
using System.Windows.Threading;

namespace BridaTec.App;

public partial class MainWindow
{
}
