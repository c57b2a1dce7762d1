namespace Belbero.Contracts;

// Type partage des appareils box (Wi-Fi / ethernet).
public record BoxDevice(string Name, string Ip, string Mac, string Iface, string Band, string Ssid);

// Carte reseau du routeur : etat du cable ethernet.
public record BoxEthLink(string Status, string Speed, string Duplex);
