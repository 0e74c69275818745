using System;

namespace evdaro.XKeys
{
    /// <summary>
    /// Holds the press state of one key. Row and Column start at 1.
    /// </summary>
    internal class KeyState
    {
        private int _row;
        private int _column;
        private int _xKeyIndex;
        private int _keyNumber;
        private DateTime? _pressedAt;
        private DateTime? _releasedAt;
        private const int KeyCount = 8;

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row 
        {
            get { return _row; }
            set { _row = value; }
        }

        public int Column
        {
            get { return _column; }
            set { _column = value; }
        }

        public int XKeyIndex
        {
            get { return _xKeyIndex; }
            set { _xKeyIndex = value; }
        }

        public int KeyNumber
        {
            get { return _keyNumber; }
            set { _keyNumber = value; }
        }

        public DateTime LastKeyDown { get; set; } = DateTime.MinValue;

        public DateTime? PressedAt
        {
            get { return _pressedAt; }
            private set { _pressedAt = value; }
        }

        public DateTime? ReleasedAt
        {
            get { return _releasedAt; }
            private set { _releasedAt = value; }
        }

        public DateTime ResetAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyState"/> class.
        /// </summary>
        /// <param name="keyNumber">The key number.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        internal KeyState(int keyNumber, int row, int column)
        {
            KeyNumber = keyNumber;
            Row = row;
            Column = column;

            // The hardware allots 8 index slots per column whatever the row count, e.g. column 2,
            // row 3 gives 10.
            XKeyIndex = (column - 1)*KeyCount + (row-1);
        }


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="KeyState"/> is pressed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pressed; otherwise, <c>false</c>.
        /// </value>
        internal bool IsDown
        {
            // A key counts as down exactly while PressedAt holds a value.
            get { return _pressedAt != null; }
            set
            {
                if (value)
                {
                    // MinValue makes the repeat timer treat a fresh press as long overdue until
                    // the caller sets LastKeyDown.
                    LastKeyDown = DateTime.MinValue;
                    _pressedAt = DateTime.Now;
                    _releasedAt = null;
                }
                else
                {
                    _releasedAt = DateTime.Now;
                    _pressedAt = null;
                }
            }
        }
    }
}
