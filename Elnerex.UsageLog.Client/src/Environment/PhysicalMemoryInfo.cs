using System;
using System.Management;
using Elnerex.UsageLog.Common;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// Provides access to an EnvironmentInfo PhysicalMemoryInfo instance
    /// </summary>
    public class PhysicalMemoryInfo
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public PhysicalMemoryInfo() : this(0, 0)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="total">Totalphysical RAM in bytes</param>
        /// <param name="free">Available free RAM in bytes</param>
        public PhysicalMemoryInfo(ulong total, ulong free)
        {
            _total = total;
            _free = free;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Call to initialize all PhysicalMemoryInfo properties at once.
        /// </summary>
        public void Initialize()
        {
            //zero variables
            _total = 0;
            // Reset first, because the loop adds to the fields. Without this, a repeated
            // Initialize would add onto the earlier totals.
            _free = 0;

            try
            {
                //create a query for CIM
                ObjectQuery query = new ObjectQuery("select * from CIM_OperatingSystem");

                //create a searcher using our query
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    //get a collection of managment objects
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        //iterate through the collection
                        foreach (ManagementObject obj in collection)
                        {
                            //get the properties as objects (KB)
                            object total = obj.GetPropertyValue("TotalVisibleMemorySize");
                            // Both WMI values are in kilobytes and unbox as UInt64. A null value
                            // counts as 0.
                            object free = obj.GetPropertyValue("FreePhysicalMemory");
                            
                            // Summed over every returned instance, normally one per running OS.
                            _total += total != null ? (ulong) total : 0;
                            _free += free != null ? (ulong) free : 0;
                        }
                    }
                }

                //multiply by 1024 to get bytes
                _total *= Constants.BytesPerKilobyte;
                // The scaling happens once, after the loop. For example, 8,388,608 KB × 1024 =
                // 8,589,934,592 bytes, which is 8 GiB.
                _free *= Constants.BytesPerKilobyte;
            }
            catch (UnauthorizedAccessException)
            {
                // Only access errors are caught, and they zero both values. Other WMI failures
                // propagate to the caller.
                _total = 0;
                _free = 0;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Total physical RAM in bytes
        /// </summary>
        public ulong Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>
        /// Available free RAM in bytes
        /// </summary>
        public ulong Free
        {
            get { return _free; }
            set { _free = value; }
        }
        #endregion

        #region Private Fields
        ulong _total;
        ulong _free;
        #endregion
    }
}
