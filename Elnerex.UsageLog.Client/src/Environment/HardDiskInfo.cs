using System;
using System.Management;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// Provides access to an EnvironmentInfo HardDiskInfo instance
    /// </summary>
    public class HardDiskInfo
    {
        #region Constructors

        /// <summary>
        /// Base constructor
        /// </summary>
        public HardDiskInfo() : this(0, 0)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="total">Hard disk total size in bytes</param>
        /// <param name="free">Hard disk available free space in bytes</param>
        public HardDiskInfo(ulong total, ulong free)
        {
            _total = total;
            _free = free;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Call to initialize all HardDiskInfo properties at once.
        /// </summary>
        public void Initialize()
        {
            // Reset first, because the loop adds to the fields. Without this, a repeated
            // Initialize would add onto the earlier totals.
            _total = 0;
            _free = 0;

            try
            {
                //create a query for Win32 disk
                ObjectQuery query = new ObjectQuery("select * from Win32_LogicalDisk where DriveType=3");

                //create a searcher using our query
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    //get a collection of managment objects
                    using (ManagementObjectCollection collection = searcher.Get())
                    {
                        //walk through the collection
                        foreach (ManagementObject obj in collection)
                        {
                            //get total and free disk size
                            object total = obj.GetPropertyValue("Size");
                            // Win32_LogicalDisk reports Size and FreeSpace as UInt64 bytes. The
                            // unboxing cast below needs exactly that type.
                            object free = obj.GetPropertyValue("FreeSpace");

                            // Sums all local fixed disks, so the values are machine-wide. For
                            // example, 256 GB and 1 TB volumes give about 1.26 TB. A null value
                            // counts as 0.
                            _total += total != null ? (ulong) total : 0;
                            _free += free != null ? (ulong) free : 0;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only access errors are caught, and they discard any partial sum. Other WMI
                // failures propagate.
                _total = 0;
                _free = 0;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Hard disk total size in bytes
        /// </summary>
        public ulong Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>
        /// Hard disk available free space in bytes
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
