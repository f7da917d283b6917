/*
 * Immutable row describing one backup job as display strings, with brushes for its icon and
 * status, and a ShowsProgress flag that defaults to false.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record BackupJobListItem(
    string JobName,
    string Source,
    string Scope,
    string Method,
    string Destination,
    string LastRun,
    string Status,
    string Icon,
    Brush IconBrush,
    Brush StatusBrush,
    Brush StatusTextBrush,
    bool ShowsProgress = false);
