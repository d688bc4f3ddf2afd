using System;

namespace Elnerex.UsageLog.Client.Environment
{   
    /// <summary>
    /// Class for containing information about a Display
    /// </summary>
    public class Display
    {
        #region Constructors
        /// <summary>
        /// Base constructor
        /// </summary>
        public Display() : this(null, 0, false)
        {
        }

         /// <summary>
         /// Constructor with parameter initialization
         /// </summary>
         /// <param name="bounds">Bounds of the display</param>
         /// <param name="bitsPerPixel">The color depth of the display</param>
         /// <param name="primary">Flag indicating whether the display is the primary display</param>
        public Display(BoundsInfo bounds, int bitsPerPixel, bool primary)
        {
            // No validation is done. bounds may be null, and the default constructor leaves
            // BitsPerPixel at 0 and Primary false.
            _boundsInfo = bounds;
            _bitsPerPixel = bitsPerPixel;
            _primary = primary;
        } 
        #endregion

        #region Private Fields
        /// <summary>
        /// Bounds of the display
        /// </summary>
        BoundsInfo _boundsInfo;

        /// <summary>
        /// The color depth of the display
        /// </summary>
        int _bitsPerPixel;

        /// <summary>
        /// Flag indicating whether the display is the primary display
        /// </summary>
        bool _primary; 
        #endregion

        #region Properties
        /// <summary>
        /// Bounds of the display
        /// </summary>
        public BoundsInfo Bounds
        {
            // The BoundsInfo is shared, not copied, so changes through it alter this display.
            get { return _boundsInfo; }
            set { _boundsInfo = value; }
        }

        /// <summary>
        /// Color depth of the display
        /// </summary>
        public int BitsPerPixel
        {
            // Comes straight from Screen.BitsPerPixel when filled by VideoInfo, for example 32.
            get { return _bitsPerPixel; }
            set { _bitsPerPixel = value; }
        }

        /// <summary>
        /// Flag indicating whether the display is the primary display
        /// </summary>
        public bool Primary
        {
            get { return _primary; }
            set { _primary = value; }
        } 
        #endregion
    }
}
