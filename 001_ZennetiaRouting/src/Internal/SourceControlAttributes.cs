/*
 * Two assembly-level attributes that record a source-control branch and revision as strings,
 * readable by reflection on the assembly.
 */
namespace Zennetia.Routing.Internal
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    public class SourceControlBranchAttribute : Attribute
    {
        public SourceControlBranchAttribute(string branch)
        {
            Branch = branch;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public string Branch { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class SourceControlRevisionAttribute : Attribute
    {
        public SourceControlRevisionAttribute(string revision)
        {
            Revision = revision;
        }

        public string Revision { get; private set; }
    }
}
