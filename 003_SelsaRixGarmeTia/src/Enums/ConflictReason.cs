namespace SelsaRix.GarmeTia.Enums
{
    /// <summary>
    /// Why saving or editing a design file conflicts with the server copy; Invalid means no conflict.
    /// </summary>
    public enum ConflictReason
    {
        Invalid,
        Outdated,
        LockedByUser,
        LockRequired
    }
}
