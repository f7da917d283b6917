/*
 * Immutable row holding one past backup run's report figures as preformatted strings, plus status
 * brushes.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record ReportHistoryItem(
    string JobName,
    string Source,
    string Started,
    string Duration,
    string Items,
    string Size,
    string Status,
    Brush StatusBrush,
    Brush StatusTextBrush);
