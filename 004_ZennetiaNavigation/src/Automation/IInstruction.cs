/*
 * Matches a command string and builds a deferred AutomationResult producer using a token mapper;
 * WaitEvent is an optional string.
 */
using System;
using LanguageExt;

namespace Zennetia.Navigation.Automation
{
    public interface IInstruction
    {
        Func<AutomationResult> BuildCommand(string command, Func<string, string> tokenMapper);
        bool Match(string command);
        Option<string> WaitEvent { get; set; }

        string Docs();
    }
}
