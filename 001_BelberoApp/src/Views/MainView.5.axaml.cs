using Avalonia.Controls;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
}
