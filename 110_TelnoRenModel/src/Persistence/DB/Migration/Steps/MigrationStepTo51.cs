namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 51
    /// </summary>
    internal class MigrationStepTo51 : MigrationSimpleStep
    {
        /// <summary>
        /// StudentSportID is an INTEGER primary key, so SQLite assigns it when omitted; StudentID
        /// carries no foreign key constraint.
        /// </summary>
        private const string Sql = @"CREATE TABLE StudentSport (StudentSportID  integer not null, Sport INTEGER, StudentID INTEGER, primary key (StudentSportID)) ";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo51"/> class.
        /// </summary>
        /// <param name="db">db</param>
        public MigrationStepTo51(NativeDB db) : base(db, 50, Sql)
        {
        }
    }
}
