namespace Zennetia.Navigation.SQLitePersistence.Migration
{
    /// <summary>
    /// This enum defines all possible results of a database migration step both at the encapsulation and database levels.
    /// </summary>
    public enum MigrationStepResult
    {
        /// <summary>
        /// The step was successful.
        /// </summary>
        Successful,

        /// <summary>
        /// The step failed.
        /// </summary>
        FinishedWithErrors,

        /// <summary>
        /// The step could not be finished.
        /// </summary>
        CouldNotFinish,
    }
}
