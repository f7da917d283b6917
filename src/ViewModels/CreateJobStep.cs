/*
 * Holds one numbered step of the create-job wizard, tracking whether it is the current step and
 * whether it is done; each flag's setter also raises a change for DisplayText so the step badge
 * redraws.
 */
using Solrevo.Office365Backup.Views;

namespace Solrevo.Office365Backup.ViewModels;

public sealed class CreateJobStep : ViewModelBase
{
    private bool isCurrent;
    private bool isCompleted;

    public CreateJobStep(int number, string title, bool isCurrent)
    {
        Number = number;
        Title = title;
        this.isCurrent = isCurrent;
    }

    public int Number { get; }

    public string Title { get; }

    public bool IsCurrent
    {
        get => isCurrent;

        set
        {
            isCurrent = value;

            OnPropertyChanged(nameof(IsCurrent));
            OnPropertyChanged(nameof(DisplayText));
        }
    }

    public bool IsCompleted
    {
        get => isCompleted;

        set
        {
            isCompleted = value;

            OnPropertyChanged(nameof(IsCompleted));
            OnPropertyChanged(nameof(DisplayText));
        }
    }

    /// <summary>
    /// Shows a fixed glyph once the step is completed and the step number otherwise; for example,
    /// step 3 shows "3" until IsCompleted turns true.
    /// </summary>
    public string DisplayText
    {
        get
        {
            return IsCompleted
                ? "\uE73E"
                : Number.ToString();
        }
    }
}
