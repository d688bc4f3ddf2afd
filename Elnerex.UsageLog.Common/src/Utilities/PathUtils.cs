/*
 * Folder helpers for log housekeeping: one totals a folder's file sizes in whole megabytes, the
 * other deletes its earliest-created file. Only files directly in the folder are considered.
 */
using System.IO;

namespace Elnerex.UsageLog.Common.Utilities
{
	public class PathUtils
	{
		public static void DeleteOldestFile(string folderPath)
		{
			try
			{
				DirectoryInfo folder = new DirectoryInfo(folderPath);
				FileInfo[] files = folder.GetFiles();
				// Starting from the current time counts only files created before now. On equal
				// times the first file found is kept.
				System.DateTime creationDate = System.DateTime.Now;
				FileInfo fileInfoFound = null;
				foreach (FileInfo file in files)
				{
					if (file.CreationTime < creationDate)
					{
						creationDate = file.CreationTime;
						fileInfoFound = file;
					}
				}
				File.Delete(fileInfoFound.FullName);
			}
			catch
			{
				throw;
			}
		}

		public static long GetFolderSizeInMegabytes(string folderPath)
		{
			long totalLength = 0;
			try
			{
				DirectoryInfo folder = new DirectoryInfo(folderPath);
				FileInfo[] files = folder.GetFiles();
				foreach (FileInfo file in files)
				{
					totalLength += file.Length;
				}
			}
			catch
			{
				throw;
			}
			// Integer division truncates, so 1,572,864 bytes gives 1 MB.
			return (totalLength / (Constants.BytesPerMegabyte));
		}
	}
}
