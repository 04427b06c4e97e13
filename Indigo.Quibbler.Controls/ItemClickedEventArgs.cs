/*
 * Carries the index, among the flow's children, of the plane that was clicked.
 */
using System;

namespace Indigo.Quibbler.Controls
{
    public class ItemClickedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public ItemClickedEventArgs(int itemIndex)
        {
            ItemIndex = itemIndex;
        }
    }
}
