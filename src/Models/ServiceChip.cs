/*
 * Immutable label pairing a title and icon with the brush that colours the icon.
 */
using System.Windows.Media;

namespace Solrevo.Office365Backup.Models;

public sealed record ServiceChip(
    string Title,
    string Icon,
    Brush IconBrush);
