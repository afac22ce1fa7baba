/*
 * Carries the outcome of the edit page back to its opener: Result holds one of the Send, Delete or
 * Cancel strings, and EditedFeedback holds the feedback as it stood when editing ended.
 */
using Zennetia.Navigation.Annotations;

using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;

using Zennetia.GeoBase;
using Zennetia.Navigation.Map;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Guidance;
using Newtonsoft.Json;

using Xamarin.Forms;
using Zennetia.GeoBase.Serialization;
using System.Reflection.Emit;

namespace Zennetia.Navigation.ViewModels.Feedback
{
    public class EditFeedbackResultViewModel : BaseViewModel
    {
        public const string Send = "send";
        public const string Delete = "delete";
        public const string Cancel = "cancel";

        private string result;
        public string Result
        {
            get { return result; }
            // Change notification is raised under the name "EditFeedbackResult", not "Result", so
            // listeners must watch for that name.
            set { SetProperty(ref result, value , "EditFeedbackResult"); }
        }

        [NotNull]
        private FeedbackModel _editedFeedback;

        [NotNull]
        public FeedbackModel EditedFeedback
        {
            get { return _editedFeedback; }
            set { SetProperty(ref _editedFeedback, value); }
        }
    }
}
