/*
 * Immutable report metric holding display text, an icon and two brushes.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record ReportMetric(
    string Title,
    string Value,
    string Detail,
    string Icon,
    Brush AccentBrush,
    Brush BackgroundBrush);
