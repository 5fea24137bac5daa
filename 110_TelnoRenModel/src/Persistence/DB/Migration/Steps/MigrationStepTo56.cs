namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 56
    /// </summary>
    internal sealed class MigrationStepTo56 : MigrationSimpleStep
    {
        /// <summary>
        /// Existing sessions get Type 0 and group sessions Type 1, so the default itself marks
        /// which table a row came from.
        /// </summary>
        private const string Sql =
            "ALTER TABLE Session ADD Type INT Default 0;\r\n" +
            "ALTER TABLE GroupSession ADD Type INT Default 1;\r\n";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo56"/> class.
        /// </summary>
        public MigrationStepTo56(NativeDB db) : base(db, 55, Sql)
        {
        }
    }
}
