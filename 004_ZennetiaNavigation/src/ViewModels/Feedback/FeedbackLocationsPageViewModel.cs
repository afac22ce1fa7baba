using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Ui.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    /// <summary>
    /// The marked locations kept on the device: a tapped one opens for editing; when the edit
    /// page closes, its result (send or delete) is applied to the edited location.
    /// </summary>
    public class FeedbackLocationsPageViewModel : BaseViewModel
    {
        readonly IEventBus _eventBus;
        readonly ITranslator _translator;
        readonly IInvoker _invoker;
        readonly FeedbackPersistence _persistence;
        readonly Func<SendFeedbackOperation> _sendOperation;
        readonly IReverseGeoCoder _reverseGeocoder;
        List<FeedbackModel> _feedbackItems = new List<FeedbackModel>();
        FeedbackModel _selectedFeedback;
        EditFeedbackResultViewModel _editResult;
        int _feedbackItemIndex;

        public FeedbackLocationsPageViewModel(IEventBus eventBus, ITranslator translator, IInvoker invoker, FeedbackPersistence persistence,
            Func<SendFeedbackOperation> sendOperation, IReverseGeoCoder reverseGeocoder)
        {
            _eventBus = eventBus;
            _translator = translator;
            _invoker = invoker;
            _persistence = persistence;
            _sendOperation = sendOperation;
            _reverseGeocoder = reverseGeocoder;
            LoadFeedbackCommand = new Command(LoadFeedback);
            EditFeedbackCommand = new Command<ItemTappedEventArgs>(e => EditFeedback(e.Item as FeedbackModel));
            BackCommand = new Command(() => App.PopPage());
        }

        /// <summary>The marked locations not sent yet.</summary>
        public List<FeedbackModel> FeedbackItems
        {
            get { return _feedbackItems; }
            private set { SetProperty(ref _feedbackItems, value); }
        }

        public FeedbackModel SelectedFeedback
        {
            get { return _selectedFeedback; }
            set { SetProperty(ref _selectedFeedback, value); }
        }

        public string EmptyFeedbackMessage => _translator.Translate("feedback/locations/none");

        /// <summary>The index of the next list row made since the list was loaded.</summary>
        public int FeedbackItemIndex => _feedbackItemIndex++;

        /// <summary>The outcome of the edit page last opened; null when none is waiting.</summary>
        public EditFeedbackResultViewModel EditResult
        {
            get { return _editResult; }
            private set { SetProperty(ref _editResult, value); }
        }

        public ICommand LoadFeedbackCommand { get; }

        public ICommand EditFeedbackCommand { get; }

        public ICommand BackCommand { get; }

        void LoadFeedback()
        {
            // Restarts the row numbering for the new list. Each read of FeedbackItemIndex uses up
            // one number, so the first row bound after a load gets 0.
            _feedbackItemIndex = 0;
            // Only location feedback not waiting to be sent is listed. MarkedLocationCount on the
            // feedback page uses the same filter, so the count and this list agree.
            FeedbackItems = _persistence.LoadAll().Where(f => f.Type == FeedbackType.Location && !f.IsWaitingToBeSent).ToList();
        }

        void EditFeedback(FeedbackModel feedback)
        {
            // A tapped item that is not a FeedbackModel arrives here as null through the "as" cast
            // and is ignored.
            if (feedback == null) return;
            // A fresh result for each edit. The edit page gets this same instance, so what it
            // records there is read back by DeleteEditedFeedback or SendEditedFeedback.
            EditResult = new EditFeedbackResultViewModel();
            var viewModel = new EditFeedbackPageViewModel(_persistence, new InteractiveMapDelegate(), _reverseGeocoder)
            {
                EditResult = EditResult,
                Feedback = feedback,
            };
            App.PushPage(new EditFeedbackPage(viewModel));
        }

        public void DeleteEditedFeedback()
        {
            // EditResult must be set by an edit opened through EditFeedback. It is cleared before
            // the delete, so a second call without a new edit finds null.
            var feedback = EditResult.EditedFeedback;
            EditResult = null;
            _persistence.Delete(feedback.PersistenceId);
            LoadFeedback();
        }

        /// <summary>Sends the edited location; one the server can't take now is kept and sent later.</summary>
        public void SendEditedFeedback()
        {
            // As in DeleteEditedFeedback, the waiting result is taken and cleared first, so one
            // edit is applied once.
            var feedback = EditResult.EditedFeedback;
            EditResult = null;
            // The continuation runs on whichever thread the send completes on. A task with no
            // exception shows the sent toast.
            _sendOperation().SendFeedback(feedback).ContinueWith(task =>
            {
                _eventBus.Post(task.Exception == null
                    ? new ShowToast("feedback/general/sent", toastType: ToastType.success)
                    : new ShowToast("feedback/general/error", toastType: ToastType.error));
                // Reloads after either outcome, through the invoker, because FeedbackItems is a
                // bound property.
                _invoker.Run(LoadFeedback);
            });
        }
    }
}
