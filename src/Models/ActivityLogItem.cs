/*
 * Immutable activity-log row holding display text and two brushes for its level.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record ActivityLogItem(
    string Time,
    string Level,
    string Message,
    Brush LevelBrush,
    Brush LevelTextBrush);
