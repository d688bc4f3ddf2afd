/*
 * Source and target formats passed to BuildUri when building the service address.
 */
namespace Elnerex.MmPlayerExport.Utilities {
    public enum Format {
        Mmap,
        Xmmap,
        CanonicalXml,
        Swf,
        Pdf,
    }
}
