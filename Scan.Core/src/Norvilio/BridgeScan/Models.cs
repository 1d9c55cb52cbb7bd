/*
 * Immutable records shared across the scan, describing volumes, file stamps, search roots, found
 * banks and folder problems.
 */
using System.IO;
namespace Norvilio.BridgeScan;
public sealed record Volume(string Id, Placement Placement, bool Supported);
/// <summary>
/// Directory and Link test attribute flags, so a junction or symbolic-link folder reports both as
/// true.
/// </summary>
public sealed record Stamp(string Id, long Logical, long Allocated, uint Links, long Modified, FileAttributes Attributes) { public bool Directory => (Attributes & FileAttributes.Directory) != 0; public bool Link => (Attributes & FileAttributes.ReparsePoint) != 0; }
public sealed record Root(string Path, string Format);
public sealed record Bank(string Name, string Path, string Format, Disposition Disposition, long Logical = 0, long Allocated = 0, long Estimate = 0, string? Detail = null);
public sealed record RootIssue(string Path, bool Missing, string? Detail);
