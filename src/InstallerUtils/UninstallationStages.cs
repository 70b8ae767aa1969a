namespace BrilaLix.renviNo.InstallerUtils
{
    /// <summary>
    /// Each name is also the key of its text in the localized table.
    /// </summary>
    public enum UninstallationStages
    {
        STOPPING_BRILALIX,
        BACKINGUP_BRILALIX_DATA,
        REMOVING_BRILALIX_SERVICES,
        REMOVING_BRILALIX_FOLDERS
    }
}
