/*
 * Holds a backup job id and a callback for going back to monitoring. OpenBackupHistory records a
 * new job id and asks the shell view model to show that job's monitoring detail.
 */
using LocalOprations;
using Solrevo.Office365Backup.Models;
using Solrevo.Office365Backup.Services;
using Solrevo.Office365Backup.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Solrevo.Office365Backup.ViewModels;

public class SessionViewModel : ViewModelBase
{
    public string JobId { get; set; }
    private readonly Action _navigateToMonitoring;
    private ShellViewModel _shell;
    public SessionViewModel(string jobId, string session, string error, Action navigateToMonitoring)
    {
        JobId = jobId;
        _navigateToMonitoring = navigateToMonitoring;
    }

    private void OpenBackupHistory(string jobId)
    {
        // A null or empty id leaves JobId and the current view unchanged.
        if (string.IsNullOrEmpty(jobId))
            return;
        JobId = jobId;
        _shell.ShowMonitoringDetail(JobId, "");
    }
}
