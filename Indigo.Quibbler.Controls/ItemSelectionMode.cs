namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// The item a ContentList selects when its items, its settings or its selection are reset;
    /// None leaves the selection as it is.
    /// </summary>
    public enum ItemSelectionMode
    {
        None,
        FirstItem,
        CenterItem,
        LastItem,
        Default
    }
}
