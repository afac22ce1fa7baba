/*
 * Builds version strings, in the form name/version:revision+branch, for assemblies that carry a
 * source-control revision attribute. Discovery filters by that attribute and formats each match
 * with GetCRSVersionString. The instance methods are virtual so they can be overridden, while the
 * static helpers read the attributes directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Zennetia.Routing.Internal
{
    public class VersionUtils
    {
        private const string CRSVersionStringFormat = "{0}/{1}:{2}+{3}";

        public virtual ReadOnlyCollection<string> DiscoverCRSVersionStrings()
        {
            // Sees only the assemblies already loaded into the current AppDomain at the time of
            // the call.
            return DiscoverCRSVersionStrings(AppDomain.CurrentDomain.GetAssemblies());
        }

        public virtual ReadOnlyCollection<string> DiscoverCRSVersionStrings(IEnumerable<Assembly> assemblies)
        {
            // Assemblies without a revision attribute are dropped. The result is a read-only list
            // in input order.
            return assemblies.Where(assembly => GetSourceRevision(assembly) != null)
                .Select(assembly => GetCRSVersionString(assembly))
                .ToList()
                .AsReadOnly();
        }

        public static string GetCRSVersionString(Assembly assembly)
        {
            string assemblyName = assembly.GetName().Name;
            string assemblyVersion = assembly.GetName().Version.ToString();
            string sourceControlRevision = GetSourceRevision(assembly);
            string branch = GetSourceBranch(assembly);

            return String.Format(CRSVersionStringFormat, assemblyName, assemblyVersion, sourceControlRevision,
                branch);
        }

        public static string GetSourceBranch(Assembly assembly)
        {
            // Reads only attributes declared on the assembly itself (not inherited) and uses only
            // the first match; returns null when there is none.
            var sourceControlBranchAttribute =
                assembly.GetCustomAttributes(typeof (SourceControlBranchAttribute), false)
                    .Cast<SourceControlBranchAttribute>()
                    .FirstOrDefault();
            return sourceControlBranchAttribute?.Branch;
        }

        public static string GetSourceRevision(Assembly assembly)
        {
            var sourceControlRevisionAttribute =
                assembly.GetCustomAttributes(typeof (SourceControlRevisionAttribute), false)
                    .Cast<SourceControlRevisionAttribute>()
                    .FirstOrDefault();
            return sourceControlRevisionAttribute?.Revision;
        }
    }
}
