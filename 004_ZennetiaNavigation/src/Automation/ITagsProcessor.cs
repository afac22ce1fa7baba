/*
 * Transforms an automation result using a set of tags, and documents itself.
 */
using System.Collections.Immutable;

namespace Zennetia.Navigation.Automation
{
    public interface ITagsProcessor
    {
        AutomationResult Process(IImmutableSet<string> tags, AutomationResult resultIn);
        string Docs();
    }
}
