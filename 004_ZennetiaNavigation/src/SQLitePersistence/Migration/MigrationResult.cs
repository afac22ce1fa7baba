using System;

namespace Zennetia.Navigation.SQLitePersistence.Migration
{
    /// <summary>
    /// What a migration run did: the schema version found before it, how it ended, and the
    /// exception that stopped it, if any.
    /// </summary>
    public class MigrationResult
    {
        public int DetectedDatabaseVersion { get; set; }

        public MigrationStepResult StepResult { get; set; }

        public Exception Exception { get; set; }
    }

    public class MigrationException : Exception
    {
        public MigrationException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>
    /// One step of the schema: brings the database from Version - 1 to Version.
    /// </summary>
    public interface IMigrationStep
    {
        int Version { get; }

        MigrationStepResult Apply(DataAccess.ILowLevelDatabase database);
    }
}
