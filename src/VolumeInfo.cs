namespace Google.Draroro.HardwareInfo
{
    /// <summary>
    /// Describes a storage volume: its identifier, size, free space, name and label.
    /// </summary>
    public record VolumeInfo(
        string VolumeId,
        long TotalSizeBytes,
        long AvailableFreeSpaceBytes,
        string Name,
        string VolumeLabel);
}
