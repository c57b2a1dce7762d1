using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    // Lights panel handlers named by MainView.axaml.
    private void OnModeMainClick(object? sender, RoutedEventArgs e) { }
    private void OnLanceurBelberoClick(object? sender, RoutedEventArgs e) { }
    private void OnColorSwatchClick(object? sender, RoutedEventArgs e) { }
    private void OnDevicePlusClick(object? sender, RoutedEventArgs e) { }
    private void OnSourceSlotPointerPressed(object? sender, PointerPressedEventArgs e) { }
    private void OnSourceSlotPointerMoved(object? sender, PointerEventArgs e) { }
    private void OnSourceSlotPointerReleased(object? sender, PointerReleasedEventArgs e) { }
    private void OnSourceSlotDrop(object? sender, DragEventArgs e) { }
    private void OnSourceSlotRenameMenu(object? sender, RoutedEventArgs e) { }
    private void OnSourceSlotSetDuplexMenu(object? sender, RoutedEventArgs e) { }
    private void OnBusStackSizeChanged(object? sender, SizeChangedEventArgs e) { }
}
