/*
 * Reports a device's total capacity, free space and serial number as a Resource.
 */
using AldeVel.Models.Base;

namespace AldeVel.Models
{
    public class SystemProperties : AldeVel.Models.Base.Resource
    {
        public long TotalCapacity { get; set; }

        public long TotalFreeSpace { get; set; }

        public string SerialNumber { get; set; }

        public SystemProperties()
            : base()
        {

        }
    }
}
