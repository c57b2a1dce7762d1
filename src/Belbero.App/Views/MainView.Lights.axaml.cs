using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Belbero.App.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace Belbero.App.Views;

public partial class MainView : UserControl
{
    // Lights panel handlers named by MainView.axaml.

    /// <summary>The mode menu: Maître or Esclave.</summary>
    private void OnModeMainClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Control button || DataContext is not MainViewModel vm) return;
        var menu = new MenuFlyout();
        foreach (var (header, maitre) in new[] { ("Maître", true), ("Esclave", false) })
            menu.Items.Add(new MenuItem
            {
                Header = header, ToggleType = MenuItemToggleType.Radio, IsChecked = vm.ModeMaitre == maitre,
                Command = new RelayCommand(() => vm.ModeMaitre = maitre),
            });
        menu.ShowAt(button);
    }

    /// <summary>The launcher: asks the agent again for its lights, then offers its settings (the mode).</summary>
    private async void OnLanceurBelberoClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel vm) return;
        await vm.LoadLightsAsync();
        OnModeMainClick(sender, e);
    }

    /// <summary>A palette or favourite swatch: its colour goes to the light of the tile it sits under.</summary>
    private void OnColorSwatchClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: string hex } swatch
            && swatch.FindAncestorOfType<ItemsControl>()?.DataContext is DeviceTileVm tile)
            tile.SendCommand.Execute(hex);
    }

    // The micro switch's Command (TileToggleMicroCommand) does the work; the slots follow the tile.
    private void OnDevicePlusClick(object? sender, RoutedEventArgs e) { }

    // Glisser une source sur une autre : la source pressée part en glisser-déposer dès que le
    // pointeur a bougé ; la cible reçoit son rang.
    private PointerPressedEventArgs? _slotPress;
    private SourceSlotVm? _dragSlot;

    private void OnSourceSlotPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control { DataContext: SourceSlotVm slot } c || !e.GetCurrentPoint(c).Properties.IsLeftButtonPressed) return;
        _slotPress = e;
        _dragSlot = slot;
    }

    private async void OnSourceSlotPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_slotPress is not { } press || sender is not Control c) return;
        var d = e.GetPosition(c) - press.GetPosition(c);
        if (Math.Abs(d.X) + Math.Abs(d.Y) < 4) return;
        _slotPress = null;
        var data = new DataTransfer();
        data.Add(DataTransferItem.CreateText(_dragSlot!.Nom));
        await DragDrop.DoDragDropAsync(press, data, DragDropEffects.Move);
        _dragSlot = null;
    }

    private void OnSourceSlotPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _slotPress = null;
    }

    private void OnSourceSlotDrop(object? sender, DragEventArgs e)
    {
        if (_dragSlot is { } from && sender is Control { DataContext: SourceSlotVm to } && DataContext is MainViewModel vm)
            vm.MoveSlot(from, to);
        _dragSlot = null;
    }

    /// <summary>"Renommer" on a slot opens the rename box of its tile.</summary>
    private void OnSourceSlotRenameMenu(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: SourceSlotVm slot } && DataContext is MainViewModel vm)
            vm.TileOf(slot).TileRenameCommand.Execute(null);
    }

    /// <summary>"Couper Micro lors du duplex": switches that flag on the slot.</summary>
    private void OnSourceSlotSetDuplexMenu(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: SourceSlotVm slot }) slot.IsEnvelope = !slot.IsEnvelope;
    }

    /// <summary>The bus column beside the grid is at least as tall as its list of sources.</summary>
    private void OnBusStackSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (sender is Control list && list.FindAncestorOfType<Border>() is { } column)
            column.MinHeight = e.NewSize.Height;
    }
}
