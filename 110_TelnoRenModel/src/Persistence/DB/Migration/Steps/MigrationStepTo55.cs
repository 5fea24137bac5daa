namespace TelnoRen.Model.Persistence.DB.Migration.Steps
{
    using TelnoRen.Model.Persistence.DB.NativeSQL;

    /// <summary>
    /// MigrationStep to Version 55
    /// </summary>
    internal sealed class MigrationStepTo55 : MigrationSimpleStep
    {
        /// <summary>
        /// All four columns start as NULL on existing rows; Session and GroupSession each receive
        /// their own TestSetName column.
        /// </summary>
        private const string Sql =
            "ALTER TABLE Take ADD ActivityOrder INT Default NULL;\r\n" +
            "ALTER TABLE Take ADD MovementVariation INT Default NULL;\r\n" +
            "ALTER TABLE Session ADD TestSetName TEXT Default NULL;\r\n" +
            "ALTER TABLE GroupSession ADD TestSetName TEXT Default NULL;\r\n";

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepTo55"/> class.
        /// </summary>
        public MigrationStepTo55(NativeDB db) : base(db, 54, Sql)
        {
        }
    }
}
