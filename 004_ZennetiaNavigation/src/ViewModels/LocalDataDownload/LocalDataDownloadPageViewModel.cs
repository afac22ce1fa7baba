/*
 * Drives a page shown while map data is copied from the SD card. The constructor subscribes to the
 * data manager's progress and completion events and schedules the copy about one second later on
 * the invoker. Progress events rewrite ProgressMessage. The completion event ends the in-progress
 * state, unsubscribes both handlers and turns reported errors into HadErrors and a message.
 * CanContinue and CanExit are derived from IsDownloadInProgress and HadErrors, which is why those
 * two setters re-raise both. ForErrorCase builds an instance already stopped with an error, so the
 * delayed start returns without copying.
 */
using System;
using System.Threading.Tasks;
using Zennetia.Navigation.Locale;

using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Zennetia.Navigation.Data;

using Zennetia.Navigation.Logging;
using Android.OS;

using System.ComponentModel.Design;
using Zennetia.Navigation.Util;
using System.Linq;

namespace Zennetia.Navigation.ViewModels.LocalDataDownload
{
    public class LocalDataDownloadPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Every event-driven property change passes through this invoker, as does the delayed
        /// start.
        /// </summary>
        private readonly IInvoker _invoker;
        private readonly IDataManager _dataManager;
        private bool _hadErrors;
        private bool _isDownloadInProgress;
        private string _message;
        private string _progressMessage;
        private Command _whenFinished;
        private Command _whenExited;


        /// <summary>
        /// Both flags are false while copying. Once stopped, exactly one is true: CanContinue with
        /// no errors, CanExit with errors.
        /// </summary>
        public bool CanContinue
        {
            get
            {
                if (IsDownloadInProgress)
                {
                    return false;
                }
                return !HadErrors;
            }
        }

        public bool CanExit
        {
            get
            {
                if (IsDownloadInProgress)
                {
                    return false;
                }
                return HadErrors;
            }
        }

        public bool HadErrors
        {
            get
            {
                return _hadErrors;
            }

            set
            {
                // Re-raises both derived flags, since their values depend on this one.
                SetProperty(ref _hadErrors, value, "HadErrors");
                OnPropertyChanged("CanContinue");
                OnPropertyChanged("CanExit");
            }
        }

        public bool IsDownloadInProgress
        {
            get
            {
                return _isDownloadInProgress;
            }

            set
            {
                SetProperty(ref _isDownloadInProgress, value, "IsDownloadInProgress");
                OnPropertyChanged("CanContinue");
                OnPropertyChanged("CanExit");
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                SetProperty(ref _message, value, "Message");
            }
        }

        public string ProgressMessage
        {
            get
            {
                return _progressMessage;
            }

            set
            {
                SetProperty(ref _progressMessage, value, "ProgressMessage");
            }
        }

        public Command WhenFinished
        {
            get { return _whenFinished; }
        }

        public Command WhenExited
        {
            get { return _whenExited; }
        }

        public LocalDataDownloadPageViewModel(Action whenFinished, IInvoker threadInvoker, IDataManager dataManager)
        {
            Logger.Log("Creating LocalDataDownloadPageViewModel");

            this._invoker = threadInvoker;
            this._dataManager = dataManager;

            // Reset some things in the VM
            Message = "Please wait while your map data is updated. This may take several minutes.";
            // Starting in progress keeps both CanContinue and CanExit false until completion or
            // until an object initializer sets this to false.
            ProgressMessage = "Calculating progress...";
            IsDownloadInProgress = true;

            // Initialize the input commands
            _whenFinished = new Command(whenFinished);
            // Exit ends the whole app by killing the current Android process.
            _whenExited = new Command(() =>
            {
                Process.KillProcess(Process.MyPid());
            });

            // Both handlers are removed in WhenSDCardDataDownloadCompletes, once the copy
            // finishes.
            _dataManager.SDCardDataDownloadComplete += WhenSDCardDataDownloadCompletes;
            _dataManager.SingleFileDownloadComplete += WhenSingleFileDownloadCompletes;

            Logger.Log("Set local download task");

            // The copy starts about one second later on the invoker, after the constructor and any
            // object initializer have run, unless the page was built already stopped.
            Task.Delay(1000).ContinueWith((t) =>
            {
                _invoker.Run(() =>
                {
                    // This check is what makes ForErrorCase skip the copy, since its initializer
                    // has already cleared the flag when the delay ends.
                    if (!IsDownloadInProgress)
                    {
                        return;
                    }
                    Logger.Log("1s delay has passed, starting download!");
                    _dataManager.StartSDCardDownload();

                });
            });
        }

        /// <summary>
        /// The finish action is a no-op. HadErrors true with no copy in progress makes CanExit true
        /// and CanContinue false, so only the exit command applies.
        /// </summary>
        public static LocalDataDownloadPageViewModel ForErrorCase(IInvoker threadInvoker, IDataManager dataManager)
        {
            var model = new LocalDataDownloadPageViewModel(() => { }, threadInvoker, dataManager)
            {
                IsDownloadInProgress = false,
                HadErrors = true,
                Message = "Navigation is unable to install its data files. Please contact support."
            };

            return model;
        }

        // This gets called when we update the progress
        protected virtual void WhenSingleFileDownloadCompletes(object sender, SingleFileDownloadCompleteEventArgs e)
        {
            // Each finished file re-renders the progress text. For example, 3 of 12 files gives "3
            // / 12 files. (25.00%)".
            _invoker.Run(() =>
            {
                var total = e.DownloadOperation.TotalFiles;
                var complete = e.DownloadOperation.DownloadedFiles;
                var percent = ((double)complete / total) * 100;
                ProgressMessage = string.Format("{0} / {1} files. ({2:N2}%)", complete, total, percent);

                Logger.Log(string.Format("Progress update: {0} / {1} ({2:N2}%)", complete, total, percent));
            });
        }

        protected virtual void WhenSDCardDataDownloadCompletes(object sender, BundleDownloadCompleteEventArgs e)
        {
            Logger.Log("Download landing page received 'finished' notification.");

            // Runs on the invoker, like the progress updates, so these property changes stay in
            // order with them.
            _invoker.Run(() =>
            {
                Message = "Map data has been copied!";
                IsDownloadInProgress = false;
                ProgressMessage = "";

                // Unsubscribing here means later notifications from the data manager no longer
                // change this page.
                _dataManager.SDCardDataDownloadComplete -= WhenSDCardDataDownloadCompletes;
                _dataManager.SingleFileDownloadComplete -= WhenSingleFileDownloadCompletes;

                // Only entries with a non-empty value count. If every value is empty, HadErrors
                // stays false, the "copied" message stays and CanContinue becomes true. With one
                // non-empty entry, the message becomes the error text followed by a line like "**
                // key: value".
                if (e.Errors.Any())
                {
                    string fullErrorText = "List of errors reported:\n";
                    foreach (var pair in e.Errors)
                    {
                        if (pair.Value.Length > 0)
                        {
                            HadErrors = true;
                            fullErrorText += "** " + pair.Key + ": " + pair.Value + "\n";
                        }
                    }
                    Logger.Log(fullErrorText);

                    if (HadErrors)
                    {
                        Message = "There were errors while copying the data. Please verify the data is correct.\n" +
                            "The Navigation cannot be launched without the proper data. Please contact the Technical Support.\n\n";
                        Message += fullErrorText;
                    }
                }
            });
        }
    }
}
