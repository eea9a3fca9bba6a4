using System;

namespace Cal.CalIO
{
    // Tells the listeners of a data set where its pattern cursor now stands.
    public class PatternCursorEventArgs : EventArgs
    {
        public PatternCursorEventArgs(int cursorPosition)
        {
            CursorPosition = cursorPosition;
        }

        public int CursorPosition { get; private set; }
    }
}
