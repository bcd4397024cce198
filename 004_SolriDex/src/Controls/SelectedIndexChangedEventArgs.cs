/*
 * Event data holding one int, NewIndex, set at construction and read-only afterwards.
 */
using System;

namespace SolriDex.Controls
{
    public class SelectedIndexChangedEventArgs : EventArgs
    {
        public int NewIndex { get; }

        public SelectedIndexChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }
    }
}
