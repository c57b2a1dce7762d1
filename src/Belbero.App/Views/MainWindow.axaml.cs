/*
 * Defines the main Avalonia window, whose layout comes from its paired markup file.
 */
using Avalonia.Controls;

namespace Belbero.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the markup; named controls exist only after this call.
        InitializeComponent();
    }
}
