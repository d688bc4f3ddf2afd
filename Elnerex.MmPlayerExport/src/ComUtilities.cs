namespace Elnerex.MmPlayerExport {
    /// <summary>
    /// Releases the COM objects that the host hands out.
    /// </summary>
    internal static class ComUtilities {
        /// <summary>
        /// Releases a COM object; does nothing for null or for an object that isn't COM, such as a
        /// form of this add-in.
        /// </summary>
        public static void Release(object comObject) {
            if (comObject != null && System.Runtime.InteropServices.Marshal.IsComObject(comObject))
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
        }
    }
}
