/*
 * Updates unsolicited-survey records, answers whether to show a survey, and offers Reset.
 */
namespace Zennetia.Navigation.Feedback
{
    public interface IUnsolicitedSurveyManager
    {
        void CheckAndUpdateUnsolicitedSurveyRecord();

        void UpdateUnsolicitedSurveyRequestRecord();

        bool ShouldShowUnsolicitedSurvey();

        void Reset();
    }
}
