using System;
using System.IO;
using System.IO.Compression;

namespace Elnerex.UsageLog.Common.Utilities
{
    /// <summary>
    /// Util class to compress files in C#
    /// </summary>
    static public class Compression
    {
        /// <summary>
        /// Helper method to compress a file on disk to gzip format.
        /// </summary>
        /// <param name="fullFileName">Full file to compress.</param>
        /// <param name="overwrite">True to require a new output file, false to create or replace it.</param>
        /// <param name="errMessage">Error message in case of failure.</param>
        /// <returns>Returns true if compression was successful, false otherwise.</returns>
        public static bool CompressFile(ref string fullFileName, bool overwrite, ref string errMessage)
        {
            try
            {
                // Read uncompressed data into a byte array
                byte[] inputBytes;
                FileInfo fInfo = new FileInfo(fullFileName);
                // The whole file is read into memory; a file of 2 GB or more overflows the int
                // cast.
                inputBytes = new byte[(int)fInfo.Length];
                FileStream f = new FileStream(fInfo.FullName, FileMode.Open);
                // One Read call is assumed to fill the buffer.
                f.Read(inputBytes, 0, (int)fInfo.Length);
                f.Close();
                // The output name is passed back through the ref parameter so the caller knows the
                // .gzip path.
                fullFileName = fullFileName + ".gzip";
 
               // Create a new file to write into
                if (overwrite)
                {
                    // CreateNew throws if the .gzip file already exists, which ends up in the
                    // false return.
                    f = new FileStream(fullFileName, FileMode.CreateNew);
                }
                else
                {
                    // Create truncates an existing file, so no tail of a longer old one is left.
                    f = new FileStream(fullFileName, FileMode.Create);
                }
                // Compress the data and output it to FileStream f; closing gzip closes f, also
                // when the write fails.
                using (GZipStream gzip = new GZipStream(f, CompressionMode.Compress))
                {
                    gzip.Write(inputBytes, 0, inputBytes.Length);
                }

                return true;
            }
           
            catch (Exception e)
            {
                errMessage = e.Message;
                return false;                
            }
        }

        /// <summary>
        /// Helper method to decompress a gzip file on disk to another file.
        /// </summary>
        /// <param name="inputFileName">Compressed input file.</param>
        /// <param name="outputFileName">Decompressed output file.</param>
        /// <param name="overwrite">Not used.</param>
        /// <param name="errMessage">Error message in case of failure.</param>
        /// <returns>Returns true if decompression was successful, false otherwise.</returns>
        public static bool DecompressFile(string inputFileName, string outputFileName, bool overwrite, ref string errMessage)
        {
            try
            {
                FileInfo fInfo = new FileInfo(inputFileName);
                // leaveOpen is true, so infile is closed by its own using, as is outfile, also
                // when reading a corrupt input throws.
                using (FileStream infile = new FileStream(fInfo.FullName, FileMode.Open))
                using (GZipStream decompress = new GZipStream(infile, CompressionMode.Decompress, true))
                using (FileStream outfile = new FileStream(outputFileName, FileMode.Create))
                {
                    int b;
                
                    // Copies one byte at a time, which is slow for large files.
                    while((b = decompress.ReadByte()) != -1)
                    {
                        outfile.WriteByte((byte)b);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                return false;
            }
        }
    }
}
