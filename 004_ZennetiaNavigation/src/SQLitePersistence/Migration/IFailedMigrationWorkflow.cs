namespace Zennetia.Navigation.SQLitePersistence.Migration
{
    /// <summary>
    /// Provides functionality for defining the behaviour for when a number of consecutive database migration steps fail.
    /// </summary>
    public interface IFailedMigrationWorkflow
    {
        /// <summary>
        /// Defined the response to a failed database migration step.
        /// </summary>
        void HandleFailure();
    }
}
