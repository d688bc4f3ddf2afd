using System;
using Elnerex.UsageLog.Common.Utilities;

namespace Elnerex.UsageLog.Client.Environment
{   
    /// <summary>
    /// Provides access to an EnvironmentInfo TrialInfo instance
    /// </summary>
    public class TrialInfo
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public TrialInfo() : this(false, 0)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="expired">Trial expiration state</param>
        /// <param name="daysRemaining">Days remaining</param>
        public TrialInfo(bool expired, int daysRemaining)
        {
            _expired = expired;
            _daysRemaining = daysRemaining;
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Call to initialize all TrialInfo properties at once.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The trial window is measured from the installer's InstallTime value.
                const int trialDays = 30;

                // The string cast throws if the value is not a string. Any failure in this block
                // keeps the constructor values: not expired and 0 days, a pair the computed path
                // never produces.
                string installTime = (string) RegistryUtils.ReadHklmRegistryValue(@"Software\Elnerex\MindManager\9\Installer\", "InstallTime");
                DateTime timeStamp = Utils.ParseMmRegistryDateTime(installTime);
                TimeSpan ts = new TimeSpan(trialDays, 0, 0, 0);
                // Example: installed 10.5 days ago gives te = 30 − 10.5 = 19.5 days, so Days is
                // 19. TimeSpan.Days truncates toward zero and turns negative once the window has
                // passed.
                TimeSpan te = (ts - (DateTime.UtcNow - timeStamp));          

                // Expired as soon as less than one whole day remains. Installed 29.5 days ago
                // gives te = 0.5 days, Days is 0, and the trial counts as expired.
                _expired = (te.Days <= 0) ? true : false;
                _daysRemaining = (_expired) ? 0 : te.Days;
            }

            catch
            {
                //do nothing, no logging information is available.
            }
        } 
        #endregion

        #region Properties
        /// <summary>
        /// Trial expiration state
        /// </summary>
        public bool Expired
        {
            get { return _expired; }
            set { _expired = value; }
        }

        /// <summary>
        /// Trial days remaining
        /// </summary>
        public int DaysRemaining
        {
            get { return _daysRemaining; }
            set { _daysRemaining = value; }
        } 
        #endregion

        #region Private Fields
        bool _expired;
        int _daysRemaining; 
        #endregion
    }
}
