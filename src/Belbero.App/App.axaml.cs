/*
 * Creates one MainViewModel at startup and gives it as DataContext to whichever root the platform
 * uses: a desktop main window or a single view. It then starts the view model's loading.
 * ViewLocator turns view models into views by rewriting the type name and creating the matching
 * view through reflection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using System.Diagnostics.CodeAnalysis;
using Belbero.App.ViewModels;
using Belbero.App.Views;

namespace Belbero.App;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var vm = new MainViewModel();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow { DataContext = vm };
        }
        else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
        {
            singleView.MainView = new MainView { DataContext = vm };
        }

        // The task is discarded rather than awaited, so the UI appears before loading finishes.
        _ = vm.LoadAsync();
        base.OnFrameworkInitializationCompleted();
    }
}

[RequiresUnreferencedCode("Default implementation of ViewLocator involves reflection which may be trimmed away.", Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control Build(object? param)
    {
        // A null parameter returns null even though the declared return type is non-nullable.
        if (param is null)
            return null!;

        // Maps a view model to its view by name, for example Belbero.App.ViewModels.MainViewModel
        // to Belbero.App.Views.MainView. Every "ViewModel" in the full name is replaced, namespace
        // included.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // Without an assembly qualifier, the lookup finds only types in the calling assembly or
        // the core library. Any other name falls through to the "Not Found" text block.
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        // Build only receives objects derived from ViewModelBase, because this template matches
        // nothing else.
        return data is ViewModels.ViewModelBase;
    }
}
