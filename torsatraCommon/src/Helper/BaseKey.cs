namespace torsatra.Common.Helper
{
    /// <summary>
    /// this enumaration will define the constants of all the BaseKeys i.e., under which
    /// these keys fall...  
    /// but they do not represent Registry HIVES. rather point to the Registry subtree
    /// under which they fall...
    /// ex. BaseKey.HKey_USERS -> HKey_USERS , this does not HUSERS hive rather can hold
    /// mulitple users and hence possible to have multiple HIVE files
    /// </summary>
    public enum BaseKey : uint
    {
        /// <summary>
        /// The values exceed int.MaxValue, which is why the type is uint. No member has 0x80000004.
        /// </summary>
        HKEY_CLASSES_ROOT = 0x80000000,
        HKEY_CURRENT_USER = 0x80000001,
        HKEY_LOCAL_MACHINE = 0x80000002,
        HKEY_USERS = 0x80000003,
        HKEY_CURRENT_CONFIG = 0x80000005
    }


}
