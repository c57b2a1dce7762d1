// Plain stand-in for Avalonia.iOS's single-view lifetime (iOS can't be built here).
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Avalonia.iOS;

internal sealed class SingleViewLifetime : ISingleViewApplicationLifetime
{
    public Control? MainView { get; set; }
}
