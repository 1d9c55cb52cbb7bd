/*
 * Produces interface text, sizes and progress messages in one of five languages. A JSON resource
 * is loaded once into a static catalog keyed by language code and then by message key. Text looks
 * up a message, applies a few fixed overrides and fills the %@ placeholders. Size and Progress
 * build on Text and on the culture that matches the code.
 */
using System.Globalization; using System.Reflection; using System.Text; using System.Text.Json; using System.Text.RegularExpressions;
namespace Norvilio.BridgeScan;
public sealed class Language(string code)
{
    /// <summary>
    /// Names gives the display names in the same order as Codes.
    /// </summary>
    public static readonly string[] Codes = ["fr", "en", "it", "es", "de"];
    public static readonly string[] Names = ["Français", "English", "Italiano", "Español", "Deutsch"];
    /// <summary>
    /// An unknown code falls back to French; for example "pt" becomes "fr".
    /// </summary>
    public string Code { get; } = Codes.Contains(code) ? code : "fr";
    public CultureInfo Culture => CultureInfo.GetCultureInfo(Code switch { "en" => "en-US", "it" => "it-IT", "es" => "es-ES", "de" => "de-DE", _ => "fr-FR" });
    /// <summary>
    /// Load runs during static initialisation, so a missing resource makes first use of the type
    /// fail.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Catalog = Load();
    private static Dictionary<string, Dictionary<string, string>> Load() { using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Scan.Core.translations.json") ?? throw new InvalidOperationException("Missing translations"); return JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(stream)!; }
    public string Text(string key, params string[] args)
    {
        // A missing key throws, so "onInternal" and "ssd" must also exist in the catalog even
        // though the lines below replace their text.
        string raw = Catalog[Code][key];
        if (key == "onInternal") raw = Code switch { "fr" => "sur le disque interne de votre PC", "en" => "on your PC’s internal drive", "it" => "sul disco interno del tuo PC", "es" => "en el disco interno de tu PC", _ => "auf dem internen Laufwerk Ihres PCs" };
        if (key == "ssd") raw = Code switch { "fr" => "SSD externe conseillé · NTFS sur Windows.", "en" => "External SSD recommended · NTFS on Windows.", "it" => "SSD esterno consigliato · NTFS su Windows.", "es" => "SSD externo recomendado · NTFS en Windows.", _ => "Externe SSD empfohlen · NTFS unter Windows." };
        // Every "Mac" is replaced, matching case exactly.
        raw = raw.Replace("Mac", "PC", StringComparison.Ordinal);
        // Placeholders are filled in order, and surplus ones become "?"; "%@ in %@" with only
        // "VST3" gives "VST3 in ?".
        int index = 0; return Regex.Replace(raw, "%@", _ => index < args.Length ? args[index++] : "?");
    }
    /// <summary>
    /// Values from 1 up to 9,999,999 bytes use MB and everything else uses GB; in French 5,000,000
    /// gives "5,00 Mo" and 12,345,678,900 gives "12,35 Go".
    /// </summary>
    public string Size(long bytes) { bool mb = bytes is > 0 and < 10_000_000; return (bytes / (double)(mb ? 1_000_000 : 1_000_000_000)).ToString("N2", Culture) + " " + (Code == "fr" ? (mb ? "Mo" : "Go") : (mb ? "MB" : "GB")); }
    /// <summary>
    /// Unknown phases show "prepare", and a null Name or Format is passed on as an empty string.
    /// </summary>
    public string Progress(Progress p) => p.Phase switch { "searching" => Text("searching", p.Format ?? ""), "analyzing" => Text("analyzing", p.Name ?? "", p.Format ?? ""), "inventory" => Text("inventory", p.Name ?? ""), "finished" => Text("finished"), _ => Text("prepare") };
}
