namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagUsersEnum
    {
        /// <summary>
        /// A count rather than a switch; read it with ValueAsInteger.
        /// </summary>
        [Flag("MAX_USERS", "Number max of students that can be created")]
        MaxUsers,
        [Flag("GROUPS_CREATION", "Allow creation of groups")]
        GroupsCreation,
        [Flag("CREATE_USER_FROM_LICENSE", "Create user when installing a license")]
        CreateUserWithLicenseData,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("MAX_USERS", "Number max of students that can be created")]
        MaxMoCapUsers = MaxUsers,
    };
}
