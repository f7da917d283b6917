 /*
  * Immutable display records for a dashboard's backup jobs, connection features, setup benefits
  * and job statistics, with WPF brushes carrying the colors.
  */
 using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

/// <summary>
/// Nothing here derives the brushes from Status, so callers must pass colors that match it.
/// </summary>
public sealed record BackupJob(
    string JobName,
    string Source,
    string Users,
    string Scope,
    string Method,
    string Format,
    string Destination,
    string LastRun,
    string Status,
    string Action,
    string Icon,
    Brush IconBrush,
    Brush StatusBrush,
    Brush StatusTextBrush);

public sealed record ConnectionFeature(
    string Title,
    string Icon,
    Brush IconBrush);

public sealed record SetupBenefit(
    string Text);

public sealed record BackupJobStat(
    string Title,
    string Value,
    string Icon,
    Brush AccentBrush,
    Brush BackgroundBrush);
