/*
 * Shared helpers for error dialogs, for parsing a product date string, and for starting or
 * stopping the log-sender executable. Starting looks up the install folder through
 * SettingsManager, launches the executable if it exists and no process of that name is running,
 * then registers it under the current user's Run key. Stopping closes the sender's window, found
 * by title, with WM_CLOSE and removes the Run entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Elnerex.UsageLog.Common.Utilities
{
	public static class Utils
	{
		static readonly string ExceptionDialogCaption = "Elnerex MindManager";
		/// <summary>
		/// The standard Windows close-window message.
		/// </summary>
		static readonly uint WM_CLOSE = 0x10;

		public static void HandleError(Exception ex)
		{
			// Shows the message and stack trace together in one dialog with no owner window.
			String errMessageString = String.Format("{0}\n{1}", ex.Message, ex.StackTrace);
		   	MessageBox.Show(null, errMessageString, ExceptionDialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ShowExceptionDialog(string message)
		{			
			MessageBox.Show(message, ExceptionDialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static DateTime ParseMmRegistryDateTime(string dateTime)
		{
            DateTime parsedDateTime = DateTime.MinValue;
            char[] delimiters = new char[] { '-', '|', ':' };
			// Input shaped as month-day-year|hour:minute:second splits into six numeric parts in
			// that order; any further parts are ignored.
			string[] dateParts = dateTime.Split(delimiters);
			try
            {
                int month = int.Parse(dateParts[0]);
                int day = int.Parse(dateParts[1]);
                int year = int.Parse(dateParts[2]);
                int hour = int.Parse(dateParts[3]);
                int minute = int.Parse(dateParts[4]);
                int second = int.Parse(dateParts[5]); //assuming GMT                    

                // The parts are taken as UTC, not local time.
                parsedDateTime = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
			}
			catch(Exception)
			{
				// Missing parts, non-numeric parts and out-of-range values all end up here as one
				// ArgumentException.
				throw new ArgumentException("Cannot parse date/time string.");
            }
            return parsedDateTime;
		}

        public static void StartLogSenderService()
        {
            string pathToExecutable = SettingsManager.GetSettings().GetInstallationPath();

            if (string.IsNullOrEmpty(pathToExecutable))
            {
                return;
            }

            if (!(pathToExecutable.EndsWith(@"\")))
            {
                pathToExecutable += @"\";
            }

            // The file name matches Constants.LogSenderApplnName.
            FileInfo executableInfo = new FileInfo(pathToExecutable + @"\MmDesignPartner.exe");
            if (!executableInfo.Exists)
                return;

            Process[] myProcess = Process.GetProcessesByName(Constants.LogSenderProcessName);

            // If a sender is already running, the method returns before starting another and
            // before touching the Run key.
            if (myProcess.Length > 0)
                return;            

            Process newAppln = new Process();
            newAppln.StartInfo.FileName = executableInfo.FullName;
            newAppln.EnableRaisingEvents = true;
            newAppln.Start();            

            // Opened writable so the sender is also registered to start at logon.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns, true))
            {
                key.SetValue(Constants.LogSenderApplnName, executableInfo.FullName);
            }
        }

        public static void StopLogSenderService()
        {           
                string pathToExecutable = SettingsManager.GetSettings().GetInstallationPath();
                if (string.IsNullOrEmpty(pathToExecutable))
                {
                    return;
                }

                if (!(pathToExecutable.EndsWith(@"\")))
                {
                    pathToExecutable += @"\";
                }

                FileInfo executableInfo = new FileInfo(pathToExecutable + @"\MmDesignPartner.exe");
                if (!executableInfo.Exists)
                {
                    return;
                }

                try
                {                                     
                    // The window is found by exact title alone.
                    uint logBrokerWindow = FindWindow(null, Constants.LogSenderWindowTitle);
                    SendMessage(logBrokerWindow, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

                    // DeleteValue throws when the entry is absent. The empty catch makes stopping
                    // best-effort, and an earlier exception skips this removal.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns, true))
                    {
                        key.DeleteValue(Constants.LogSenderApplnName);
                    }
               }
               catch(Exception)
               { 
               }
        }
        
        /// <summary>
        /// Window handles are passed and returned as uint.
        /// </summary>
        [DllImport("User32.dll")]
		public static extern long SendMessage(uint hwnd, uint wMsg, IntPtr wParam, IntPtr lParam);
		
        [DllImport("User32.dll")]
		public static extern uint FindWindow(string lpClassName, string lpWindowName);
    }
}
