using System.Net.WebSockets;
using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belbero.App.Services;
using Belbero.Contracts;

namespace Belbero.App.ViewModels;

/// <summary>
/// Un service de l'infrastructure. Le nom technique d'origine reste accessible
/// (Name/Description bruts, utilisés pour les actions start/stop/restart et pour
/// retrouver l'URL Web associée) ; l'écran, lui, montre un libellé lisible et la
/// pastille d'état.
/// </summary>
public partial class ServiceItem : ObservableObject
{
    /// <summary>
    /// Name and Description are fixed here; later Update calls only refresh the state text and the
    /// brush.
    /// </summary>
    public ServiceItem(ServiceStatus s)
    {
        Name = s.Name;
        Description = s.Description;
        Update(s);
    }

    /// Nom technique (identifiant systemd) — conservé brut.
    public string Name { get; }

    /// Description brute renvoyée par l'agent (souvent un nom technique aussi) — conservée brute.
    public string Description { get; }

    /// Libellé lisible affiché à l'écran ; retombe sur la description brute si le service n'a pas de libellé dédié.
    public string Summary =>
        FriendlyLabels.TryGetValue(Name, out var friendly) ? friendly : Description;

    /// Adresse du service Web associé (panneau d'administration, configuration web, applicatif de configuration…), s'il y en a un.
    public string? WebUrl => WebUrls.GetValueOrDefault(Name);

    public bool HasWeb => WebUrl != null;

    public void Update(ServiceStatus s)
    {
        StateText = s.SubState; // sous-état lisible de systemd (ex. "running", "dead")
        // The sub-state text is refreshed on every call, but the brush is rebuilt only when the
        // state changes, since the sub-state can change while the state stays the same.
        if (s.State == _lastState) return;
        _lastState = s.State;
        // Unknown states get the same muted colour as Inactive and as the initial brush.
        StateBrush = new SolidColorBrush(Color.Parse(s.State switch
        {
            ServiceState.Running => "#0ca30c",   // --vert
            ServiceState.Failed => "#d03b3b",    // --rouge
            ServiceState.Activating or ServiceState.Deactivating => "#fab219", // --jaune
            ServiceState.Inactive => "#8d84b0",  // --texte-muet
            _ => "#8d84b0",                      // --texte-muet (état inconnu)
        }));
    }

    [ObservableProperty] private string _stateText = "";
    [ObservableProperty] private IBrush _stateBrush = new SolidColorBrush(Color.Parse("#8d84b0"));
    /// <summary>
    /// Starts as -1 so the Update call in the constructor compares against it, and any other state
    /// sets the brush there.
    /// </summary>
    private ServiceState _lastState = (ServiceState)(-1);

    // =====================================================================
    // Correspondance technique → humain (affichage service par service)
    //
    // Ces deux dictionnaires sont le seul endroit à maintenir : pour un nouveau
    // service, ajoute son libellé lisible ici (Summary retombe sur la
    // description brute s'il n'y est pas) et, le cas échéant, son URL Web.
    // =====================================================================

    private static readonly Dictionary<string, string> FriendlyLabels = new(StringComparer.Ordinal)
    {
        ["dnsmasq.service"] = "DNS · résolution de noms du réseau local",
        ["hostapd.service"] = "Wi-Fi · point d'accès",
        ["openvpn@server.service"] = "VPN · accès réseau à distance",
        ["openvpn@client.service"] = "VPN · client sortant",
        ["homebridge.service"] = "Éclairage domotique (HomeKit)",
        ["hyperion@kiosk.service"] = "Écran immersif · rétroéclairage projecteur",
        ["smbd.service"] = "Partage de fichiers (Samba)",
    };

    /// <summary>
    /// Keys use ordinal comparison, so they must match the unit name exactly, case and suffix
    /// included. A service missing here has a null WebUrl and HasWeb false.
    /// </summary>
    private static readonly Dictionary<string, string> WebUrls = new(StringComparer.Ordinal)
    {
        ["homebridge.service"] = "http://192.168.1.150:8581",
        ["hyperion@kiosk.service"] = "http://192.168.1.150:8090",
    };
}
