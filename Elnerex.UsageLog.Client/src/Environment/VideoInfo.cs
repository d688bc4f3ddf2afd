using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Elnerex.UsageLog.Client.Environment
{
    /// <summary>
    /// Provides access to an EnvironmentInfo VideoInfo instance
    /// </summary>
    public class VideoInfo
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public VideoInfo() 
        {
            // Displays is null, not empty, until Initialize runs or a list is assigned.
            _displays = null;
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="displays">List of Display instances</param>
        public VideoInfo(List<Display> displays)
        {
            // Copies the list itself but shares the Display objects. A null argument throws
            // ArgumentNullException.
            _displays = new List<Display>(displays);
        }
        #endregion

        #region Properties
        /// <summary>
        /// First pass at an entirely safe (CLS-compliant) class for representing the display collection
        /// </summary>
        public List<Display> Displays
        {
            get { return _displays; }
            set { _displays = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Call to initialize all VideoInfo properties at once
        /// </summary>
        public void Initialize()
        {
            // A fresh list on each call, so a repeated Initialize does not duplicate displays.
            _displays = new List<Display>();

            // Adds one Display per attached screen, in the order Screen.AllScreens returns them.
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle screenBounds = screen.Bounds;
                _displays.Add(new Display(
                                  new BoundsInfo(
                                      screenBounds.X, screenBounds.Y, 
                                      screenBounds.Width, screenBounds.Height),
                                       screen.BitsPerPixel, screen.Primary
                                               ));
            }
        }
        #endregion

        #region Private Fields
        List<Display> _displays;
        #endregion
    }
}
