using System.Windows.Input;
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

/// <summary>
/// Clickable dashboard card; a card with no Command is a plain one. Equality compares brushes by
/// reference.
/// </summary>
public sealed record ActionCard(
    string Title,
    string Description,
    string Icon,
    Brush AccentBrush,
    Brush BackgroundBrush,
    ICommand Command = null);
