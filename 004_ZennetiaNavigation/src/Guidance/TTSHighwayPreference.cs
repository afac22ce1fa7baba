/*
 * Highway speech choices; SpeakHighwayNumber is zero and the default.
 */
namespace Zennetia.Navigation.Guidance
{
    public enum TTSHighwayPreference
    {
        SpeakHighwayNumber,
        SpeakHighwayName,
        SpeakBothNumberAndName
    }
}
