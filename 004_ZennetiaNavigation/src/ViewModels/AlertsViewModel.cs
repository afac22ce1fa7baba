using System.Collections.Generic;
using System.Windows.Input;
using TinyIoC;
using Xamarin.Forms;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>The alerts page: the app's alert monitor, its alerts, the one shown, marking them read.</summary>
    public class AlertsViewModel : BaseViewModel
    {
        public const string ActiveAlertsPropertyName = nameof(ActiveAlerts);
        public const string SelectedAlertPropertyName = nameof(SelectedAlert);
        public const string MarkAlertsReadCommandPropertyName = nameof(MarkAlertsReadCommand);

        NavigoAlert _selectedAlert;

        /// <summary>
        /// Resolves the monitor from TinyIoC's current container.
        /// </summary>
        public AlertsViewModel() : this(TinyIoCContainer.Current.Resolve<AlertMonitor>())
        {
        }

        public AlertsViewModel(AlertMonitor alertMonitor)
        {
            AlertMonitor = alertMonitor;
            MarkAlertsReadCommand = new Command(AlertMonitor.MarkAllRead);
            // Only ActiveAlerts is raised again. SelectedAlert keeps its alert even after the list
            // changes.
            AlertMonitor.AlertsChanged += () => OnPropertyChanged(ActiveAlertsPropertyName);
            var alerts = AlertMonitor.ActiveAlerts;
            // The first alert starts out selected, or none when the list is empty.
            _selectedAlert = alerts.Count > 0 ? alerts[0] : null;
        }

        public AlertMonitor AlertMonitor { get; }

        public IList<NavigoAlert> ActiveAlerts => AlertMonitor.ActiveAlerts;

        public NavigoAlert SelectedAlert
        {
            get => _selectedAlert;
            set => SetProperty(ref _selectedAlert, value);
        }

        public ICommand MarkAlertsReadCommand { get; }
    }
}
