/*
 * Bindable tenant summary row. Its IsSelected setter raises a property-changed notification and,
 * when the value turns true, passes the row itself to the OnAccountSelected callback.
 */
using Solrevo.Office365Backup.Views;
using System;

namespace Solrevo.Office365Backup.Models;

public class TenantAccountOption : ViewModelBase
{
    private bool isSelected;

    public Action<TenantAccountOption>? OnAccountSelected { get; set; }

    public TenantAccountOption(
        string tenant,
        string users,
        string mailboxes,
        string oneDriveAccounts,
        string sharePointSites,
        string lastSync,
        bool isSelected
    )
    {
        Tenant = tenant;
        Users = users;
        Mailboxes = mailboxes;
        OneDriveAccounts = oneDriveAccounts;
        SharePointSites = sharePointSites;
        LastSync = lastSync;
        // The constructor sets the field, not the property, so a row created as selected raises no
        // notification or callback.
        this.isSelected = isSelected;
    }

    public string Tenant { get; set; }

    public string Users { get; set; }

    public string Mailboxes { get; set; }

    public string OneDriveAccounts { get; set; }

    public string SharePointSites { get; set; }

    public string LastSync { get; }

    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Setting the current value again does nothing, so selecting an already selected row
            // fires no callback.
            if (isSelected != value)
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                // Deselecting only notifies; the callback runs only when the value changes from
                // false to true.
                if (isSelected)
                {
                    OnAccountSelected?.Invoke(this);
                }
            }
        }
    }


}
