namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 52
    /// </summary>
    internal class MigrationStepTo52 : MigrationSimpleStep
    {
        /// <summary>
        /// FavoriteActivityID is assigned by SQLite when omitted; nothing prevents the same
        /// Activity being stored twice.
        /// </summary>
        private const string Sql = @"CREATE TABLE FavoriteActivity (FavoriteActivityID integer not null, Activity INTEGER, primary key (FavoriteActivityID)) ";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo52"/> class.
        /// </summary>
        public MigrationStepTo52(NativeDB db) : base(db, 51, Sql)
        {
        }
    }
}
