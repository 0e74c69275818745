/*
 * Carries one key change from XKeysManager to KeyStateChanged subscribers: the device number from
 * its settings, the 1-based column and row, and whether the key went down.
 */
using System;

namespace evdaro.XKeys
{
    public class XKeysKeyEventArgs : EventArgs
    {
        private int _deviceNumber;
        private bool _isDown;
        private bool _isInitialDown;
        private int _column;
        private int _row;
        private bool _isHandled;

        public int DeviceNumber
        {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        }

        public bool IsDown
        {
            get { return _isDown; }
            set { _isDown = value; }
        }

        public bool IsInitialDown
        {
            get { return _isInitialDown; }
            set { _isInitialDown = value; }
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public int Row
        {
            get { return _row; }
            set { _row = value; }
        }

        /// <summary>
        /// A subscriber sets this on a key-down to mark it as handled; XKeysManager passes the
        /// value back, so the device lights the key blue rather than red.
        /// </summary>
        public bool IsHandled
        {
            get { return _isHandled; }
            set { _isHandled = value; }
        }
    }
}
