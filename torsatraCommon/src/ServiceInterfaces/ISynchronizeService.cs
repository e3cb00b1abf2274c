namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// Files that the Normalize service keeps, read block by block.
    /// </summary>
    public interface ISynchronizeService
    {
        /// <summary>
        /// The text of the file from byte start up to end (at most blockSize bytes); "" past its end.
        /// </summary>
        string ReadFile(string path, long start, long end, long blockSize);
    }
}
