using System;

namespace Elnerex.UsageLog.Client.Environment
{   
    /// <summary>
    /// Class to contain the bounds of an object
    /// </summary>
    public class BoundsInfo
    {
        #region Constructor
        /// <summary>
        /// Base constructor
        /// </summary>
        public BoundsInfo() : this(0, 0, 0, 0)
        {
        }

        /// <summary>
        /// Constructor with parameter initialization
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public BoundsInfo(int x, int y, int width, int height)
        {
            // Values come from Screen.Bounds in virtual-screen pixels. A monitor left of or above
            // the primary one has a negative X or Y, for example X = -1920.
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        } 
        #endregion

        #region Fields
        /// <summary>
        /// X coordinate of display bounds.
        /// </summary>
        int _x;

        /// <summary>
        /// Y coordinate of display bounds.
        /// </summary>
        int _y;

        /// <summary>
        /// Width of display bounds.
        /// </summary>
        int _width;

        /// <summary>
        /// Height of display bounds.
        /// </summary>
        int _height;

        #endregion
        /// <summary>
        /// X coordinate of the object
        /// </summary>
        public int X
        {
            get { return _x; }
            set { _x = value; }
        }

        /// <summary>
        /// Y coordinate of the object
        /// </summary>
        public int Y
        {
            get { return _y; }
            set { _y = value; }
        }

        /// <summary>
        /// Width of the objects bounds
        /// </summary>
        public int Width
        {
            // Width and height are in pixels, for example 1920 × 1080 for a full-HD display.
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Height of the objects bounds
        /// </summary>
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
    }

}
