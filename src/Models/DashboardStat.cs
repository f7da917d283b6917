/*
 * Immutable dashboard figure; as a record it compares by value, with brushes compared by
 * reference.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record DashboardStat(
    string Title,
    string Value,
    string Icon,
    Brush AccentBrush,
    Brush BackgroundBrush);
