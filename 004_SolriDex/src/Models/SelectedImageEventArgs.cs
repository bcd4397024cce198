/*
 * Event data carrying the selected image source, which is fixed at construction.
 */
using System;

namespace SolriDex.Models
{
    public class SelectedImageEventArgs : EventArgs
    {
        public string Source { get; private set; }

        public SelectedImageEventArgs(string selectedSource)
        {
            Source = selectedSource;
        }
    }
}
