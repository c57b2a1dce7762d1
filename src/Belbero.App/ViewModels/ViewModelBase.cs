using CommunityToolkit.Mvvm.ComponentModel;

namespace Belbero.App.ViewModels;

/// <summary>Base of the view models that the ViewLocator maps to a view by name.</summary>
public abstract class ViewModelBase : ObservableObject
{
}
