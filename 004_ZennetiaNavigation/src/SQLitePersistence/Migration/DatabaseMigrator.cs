using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;

namespace Zennetia.Navigation.SQLitePersistence.Migration
{
    /// <summary>
    /// Brings the app's database up to the newest schema: reads the schema version, then applies
    /// each step above it in order, each in its own transaction, recording the version after
    /// each. A step that throws or can't finish is rolled back and ends the run (CouldNotFinish);
    /// a step that finishes with errors is kept and the run goes on (FinishedWithErrors).
    /// </summary>
    public class DatabaseMigrator
    {
        public const string DatabaseFileName = "navigation.db";

        /// <summary>The schema steps, oldest first. A store adds its table's step here.</summary>
        public static readonly List<IMigrationStep> Steps = new List<IMigrationStep>();

        readonly Func<ILowLevelDatabase> _openDatabase;
        readonly IReadOnlyList<IMigrationStep> _steps;

        public DatabaseMigrator(Func<ILowLevelDatabase> openDatabase, IEnumerable<IMigrationStep> steps = null)
        {
            _openDatabase = openDatabase;
            _steps = (steps ?? Steps).OrderBy(s => s.Version).ToList();
        }

        public MigrationResult Migrate()
        {
            var result = new MigrationResult { StepResult = MigrationStepResult.Successful };
            using (var database = _openDatabase())
            {
                database.Connect();
                result.DetectedDatabaseVersion = database.GetSchemaVersion();
                foreach (var step in _steps.Where(s => s.Version > result.DetectedDatabaseVersion))
                {
                    database.BeginTransaction();
                    MigrationStepResult stepResult;
                    try
                    {
                        stepResult = step.Apply(database);
                    }
                    catch (Exception e)
                    {
                        database.Rollback();
                        result.StepResult = MigrationStepResult.CouldNotFinish;
                        result.Exception = new MigrationException($"Migration to version {step.Version} failed.", e);
                        return result;
                    }
                    if (stepResult == MigrationStepResult.CouldNotFinish)
                    {
                        database.Rollback();
                        result.StepResult = MigrationStepResult.CouldNotFinish;
                        return result;
                    }
                    database.SetSchemaVersion(step.Version);
                    database.Commit();
                    Logger.Log($"Database migrated to version {step.Version} ({stepResult}).");
                    if (stepResult == MigrationStepResult.FinishedWithErrors) result.StepResult = MigrationStepResult.FinishedWithErrors;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// After a failed migration the database can't be trusted: it is deleted, so the app starts
    /// with an empty one.
    /// </summary>
    public class DeleteDatabaseWorkflow : IFailedMigrationWorkflow
    {
        readonly string _databasePath;

        public DeleteDatabaseWorkflow(string databasePath)
        {
            _databasePath = databasePath;
        }

        public void HandleFailure()
        {
            try
            {
                if (System.IO.File.Exists(_databasePath)) System.IO.File.Delete(_databasePath);
            }
            catch (Exception e)
            {
                throw new MigrationException("Could not delete " + _databasePath, e);
            }
        }
    }
}
