/*
 * Immutable menu entry; changing IsSelected means creating a new item, such as with a
 * with-expression.
 */
using System.Windows.Input;

namespace Solrevo.Office365Backup.Models;

public sealed record NavigationItem(
    string Title,
    string Icon,
    bool IsSelected,
    ICommand Command);
