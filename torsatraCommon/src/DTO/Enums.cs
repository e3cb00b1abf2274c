/*
 * Shared enums for schema table kinds, upgrade file kinds, group types, license types, task
 * sources and file transfer status. Most members are numbered implicitly from zero, while some
 * enums pin explicit values.
 */
namespace torsatra.Common.DTO
{
    public enum SchemaTableType
    {
        TBL_ADDREMOVE,
        TBL_EXE,
        TBL_GROUPING,
        TBL_INTERNALVER,
        TBL_MARKETVER,
        TBL_ORGS,
        TBL_TAXONOMY,
        TBL_PRODUCTS,
        TBL_EDITIONS,
        TBL_VERSIONS,
        TBL_RELEASES,
        TBL_VERGROUPS
    }

    /// <summary>
    /// Values are fixed from 0 to 5, so Null = 0 is also what an unset field of this type holds.
    /// </summary>
    public enum UpgradeFileType
    {
        /// <summary>
        /// null
        /// </summary>
        Null = 0,

        /// <summary>
        /// Catalog
        /// </summary>
        Catalog = 1,

        /// <summary>
        /// Updatable file
        /// </summary>
        UpdatableFile = 2,

        /// <summary>
        /// Real timefile 
        /// </summary>
        RealtimeFile = 3,

        /// <summary>
        /// Update Set
        /// </summary>
        UpdateSet = 4,

        /// <summary>
        /// Enforced collection
        /// </summary>
        Enforced = 5

    }


    /// <summary>
    /// Each member has an explicit value, so stored numbers stay stable if members are reordered.
    /// </summary>
    public enum GrouptType
    {
        Catalog = 0,
        Software = 1,
        SIGN_FINGERPRINT = 2,
        CATALOG = 3
    }


    public enum RequiredLicenseType
    {
        Term,
        Trial,
        Temp

    }

    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum TaskSource
    {
        File = 1,
        Database = 2
    }

    public enum TransferFileStatus { Null, Transdering, Failed, Warning, Success }

}
