namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// One "did you know" feature suggestion (IDidYouKnowPromptManager). Nothing in this build
    /// reads its content yet.
    /// </summary>
    public class FeatureSuggestionInfo
    {
    }
}
