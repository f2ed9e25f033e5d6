/*
 * Adds a SystemSpec constructor for callers with no CPU manufacturer, plus read-only C-drive type
 * and free-space properties. The constructor forwards every argument to another constructor,
 * passing CpuManufacturer.Unknown as the manufacturer, then assigns the two drive properties
 * itself.
 */
using System.Collections.Generic;

namespace Google.Draroro.HardwareInfo
{
    public partial record SystemSpec
    {
        public SystemSpec(
            OperatingSystem os,
            string osVersion,
            string systemManufacturer,
            string systemModel,
            string motherboardManufacturer,
            string motherboardModel,
            string biosVendor,
            string biosDefaultVersion,
            List<string> biosVersions,
            BiosType biosType,
            string processor,
            ulong? processorId,
            int numPhysicalCores,
            int numLogicalCores,
            int systemMemoryMb,
            bool virtualizationEnabled,
            bool hasSecondLevelAddressTranslation,
            bool hyperVEnabled,
            DriveType cDriveType,
            long cFreeDriveSpaceMb,
            bool isAdministrator,
            List<DisplayCardSpec> cardSpecs)
            : this(os, osVersion, systemManufacturer, systemModel, motherboardManufacturer, motherboardModel,
                biosVendor, biosDefaultVersion, biosVersions, biosType, CpuManufacturer.Unknown, processor, processorId,
                numPhysicalCores, numLogicalCores, systemMemoryMb, virtualizationEnabled, hasSecondLevelAddressTranslation,
                hyperVEnabled, cDriveType, cFreeDriveSpaceMb, isAdministrator, cardSpecs)
        {
            // Get-only properties can be set only during construction; these assignments run after
            // the chained constructor returns, so they decide the final values.
            CDriveType = cDriveType;
            CFreeDriveSpaceMb = cFreeDriveSpaceMb;
        }

        public DriveType CDriveType { get; }
        /// <summary>
        /// Stored exactly as given, with no range or sign check.
        /// </summary>
        public long CFreeDriveSpaceMb { get; }
    }
}
