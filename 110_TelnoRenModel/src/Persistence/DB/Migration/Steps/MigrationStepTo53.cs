namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 53
    /// </summary>
    internal class MigrationStepTo53 : MigrationSimpleStep
    {
        /// <summary>
        /// Two statements in one string; TestOrder holds each activity's position within its
        /// TestSet, and TestSetID is not enforced as a foreign key.
        /// </summary>
        private const string Sql = @"CREATE TABLE TestSet (TestSetID integer not null, Name text not null, Description text, primary key (TestSetID));CREATE TABLE TestSetActivity (TestSetActivityID integer not null, TestSetID integer,TestOrder INTEGER,Activity INTEGER,primary key (TestSetActivityID)); ";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo53"/> class.
        /// </summary>
        public MigrationStepTo53(NativeDB db) : base(db, 52, Sql)
        {
        }
    }
}
