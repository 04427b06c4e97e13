/*
 * Which way a view moves the selection when it is scrolled.
 */
namespace Indigo.Quibbler.Controls
{
    public enum ScrollDirection
    {
        Previous,
        Next
    }
}
