using Avalonia.iOS;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Fonts.Inter;
using Foundation;
using ObjCRuntime;
using UIKit;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Linq;

namespace Belbero.iOS
{
    // Registers this class with the Objective-C runtime under the name "AppDelegate".
    [Register("AppDelegate")]
    public class AppDelegate : AvaloniaAppDelegate<App.App>
    {
        protected override AppBuilder CustomizeAppBuilder(AppBuilder builder)
        {
            // The base call runs first so Avalonia's iOS platform setup is kept, then the bundled
            // Inter typeface is added for the UI.
            return base.CustomizeAppBuilder(builder)
                .WithInterFont();
        }
    }

    public class Application
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
