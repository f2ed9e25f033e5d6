/*
 * Describes one blocklist rule: a vendor, an optional device, a driver version and a comparison
 * operator. Compare applies that operator to two parsed versions.
 */
using DriverCompareOp = Google.Draroro.HardwareInfo.GraphicsDriverBlockStrategy.DriverCompareOp;

namespace Google.Draroro.HardwareInfo
{
    internal struct BlocklistData
    {
        internal uint VendorId;

        internal string DriverVersion;

        internal DriverCompareOp CompareOp;

        internal uint? DeviceId;


        // Return true if [version] passes [CompareOp] against [blocklistVersion].
        internal bool Compare(System.Version version, System.Version blocklistVersion)
        {
            switch (CompareOp)
            {
                case DriverCompareOp.EqualTo:
                    return version == blocklistVersion;

                case DriverCompareOp.LessThanOrEqualTo:
                    return version <= blocklistVersion;

                // Any operator other than the two named ones falls back to an exact-match test.
                default:
                    return version == blocklistVersion;
            }
        }
    };
}
