/*
 * Checks names against Windows file-naming rules, lists the standard plug-in folders to search,
 * and walks a folder tree looking for a non-empty .n2v file. Name and ContainsVectors report a
 * problem by throwing ScanFailure instead of returning a status. ContainsVectors touches the file
 * system only through the IReadOnlyFiles it is given, while Roots builds its paths from this
 * machine's special folders.
 */
namespace Norvilio.BridgeScan;

public static class BridgeRecognition
{
    /// <summary>
    /// Matched without regard to case; ContainsVectors skips any entry with one of these extensions
    /// before asking for its details, so a folder named like "X.vst3" is never descended into.
    /// </summary>
    public static readonly HashSet<string> Forbidden = new([".exe", ".dll", ".vst", ".vst3", ".aaxplugin", ".component", ".sys", ".lnk", ".bat", ".cmd", ".ps1", ".com", ".scr", ".msi"], StringComparer.OrdinalIgnoreCase);
    public static void Name(string name)
    {
        // Refuses names that are blank, longer than 120 characters, start or end with a dot, end
        // with a space, or contain path-invalid or control characters; for example ".hidden" and
        // "bank." both throw.
        if (string.IsNullOrWhiteSpace(name) || name.Length > 120 || name is "." or ".." || name.StartsWith('.') || name.EndsWith('.') || name.EndsWith(' ') || name.IndexOfAny("<>:\"/\\|?*\0".ToCharArray()) >= 0 || name.Any(char.IsControl)) throw new ScanFailure("Nom non pris en charge.");
        // Only the text before the first dot is checked, so "con.txt" yields "CON" and is refused.
        string root = name.Split('.')[0].ToUpperInvariant();
        // The pattern also accepts superscript 1 to 3, so "COM¹" is refused just like "COM9".
        if (new[] { "CON", "PRN", "AUX", "NUL", "CLOCK$" }.Contains(root) || System.Text.RegularExpressions.Regex.IsMatch(root, "^(COM|LPT)[0-9¹²³]$")) throw new ScanFailure("Nom réservé par Windows.");
    }
    public static bool ContainsVectors(string root, IReadOnlyFiles files, CancellationToken ct)
    {
        int count = 0;
        // The walk is depth-first and returns true at the first hit, which stops every enclosing
        // loop.
        bool Walk(string folder, int depth)
        {
            // Depth counts folders below the root, so a chain 128 levels deep throws. The count is
            // shared by the whole walk and grows once per folder and once per entry, so the
            // 200,000 cap applies to their total.
            if (depth >= 128 || ++count > 200_000) throw new ScanFailure("Limite de reconnaissance atteinte.");
            ct.ThrowIfCancellationRequested();
            using var _ = files.GuardDirectory(folder);
            foreach (string path in files.Entries(folder))
            {
                ct.ThrowIfCancellationRequested(); if (++count > 200_000) throw new ScanFailure("Limite d’inventaire atteinte.");
                if (Forbidden.Contains(Path.GetExtension(path))) continue;
                // Links are skipped, so a link pointing back up the tree cannot make the walk
                // loop.
                var info = files.Info(path); if (info.Link) continue;
                if (info.Directory) { if (Walk(path, depth + 1)) return true; continue; }
                // A zero-length .n2v file does not count as a match.
                if (Path.GetExtension(path).Equals(".n2v", StringComparison.OrdinalIgnoreCase) && info.Logical > 0) return true;
            }
            return false;
        }
        return Walk(root, 0);
    }
    public static IReadOnlyList<Root> Roots()
    {
        // Seven base folders, each tagged with the plug-in format expected there.
        List<Root> roots = [new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "VST3"), "VST3"), new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "Avid", "Audio", "Plug-Ins"), "AAX"), new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "VstPlugins"), "VST2"), new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Steinberg", "VstPlugins"), "VST2"), new(Path.Combine(Path.GetPathRoot(Environment.SystemDirectory) ?? @"C:\", "VSTPlugins"), "VST2"), new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "VST2"), "VST2"), new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Common", "VST3"), "VST3")];
        List<Root> all = new(roots);
        foreach (Root root in roots)
            foreach (string vendor in new[] { "Acustica", "Acustica64", "Acustica Audio" })
                all.Add(new(Path.Combine(root.Path, vendor), root.Format));
        // Paths are normalised with GetFullPath and compared without regard to case. The first
        // occurrence is kept, so a base entry wins over a vendor subfolder that resolves to the
        // same path.
        return all.DistinctBy(r => Path.GetFullPath(r.Path), StringComparer.OrdinalIgnoreCase).ToArray();
    }
}
