/*
 * Holds an array of add-in names in a COM-creatable object. With ClassInterfaceType.None, COM
 * callers work through IAddInsInfo, and EnvironmentInfo keeps one in its AddInsInfo property.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// AddInsInfo class
    /// </summary>
    [ProgId("Elnerex.Library.AddInsInfo")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C6511FD5-8A11-4377-AF88-350DA266FFBC")]
    public class AddInsInfo : IAddInsInfo
    {
        private string[] _addIns;

        /// <summary>
        /// Parameterless constructor, needed for COM creation by ProgId, leaves the array null
        /// until SetAddIns or the setter assigns one.
        /// </summary>
        public AddInsInfo()
            : this(null)
        {
        }

        private AddInsInfo(string[] addIns)
        {
            _addIns = addIns;
        }

        public void SetAddIns(string[] addIns)
        {
            _addIns = addIns;
        }

        public string[] AddIns
        {
            get { return _addIns; }
            set { _addIns = value; }
        }
    }
}
