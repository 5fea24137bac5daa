namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 50
    /// </summary>
    internal class MigrationStepTo50 : MigrationSimpleStep
    {
        /// <summary>
        /// Existing takes get Activity 0, so 0 is the value for rows recorded before this version.
        /// </summary>
        private const string Sql = @"Alter TABLE Take ADD Activity INTEGER Default 0; ";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo50"/> class.
        /// </summary>
        public MigrationStepTo50(NativeDB db) : base(db, 49, Sql)
        {
        }
    }
}
