/*
 * Manages the did-you-know feature prompts. It parses suggestions from JSON, lists them, and shows
 * a prompt when its conditions are met. For each suggestion it tracks a selected flag stored under
 * a key name, whether the option should show, and whether the feature is new.
 */
using System.Collections.Generic;

namespace Zennetia.Navigation.Settings
{
    public interface IDidYouKnowPromptManager
    {
        int SuggestionsCount { get; }

        void ShowDidYouKnowPromptIfConditionsAreMet ();
        List<FeatureSuggestionInfo> ParseJson();
        List<FeatureSuggestionInfo> GetListOfFeatureSuggestions();
        string GetSelectedFromDidYouKnowKeyName(FeatureSuggestionInfo featureSuggestionInfo);
        bool ShouldShowOption(FeatureSuggestionInfo featureSuggestionInfo);
        /// <summary>
        /// By default this sets the flag; passing false for shouldSet gives the other state.
        /// </summary>
        void SetSelectedFromDidYouKnowKeyName(FeatureSuggestionInfo featureSuggestionInfo, bool shouldSet = true);
        bool IsNewFeature(FeatureSuggestionInfo featureSuggestionInfo);
    }
}
