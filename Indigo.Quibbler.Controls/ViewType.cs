namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// The view a ContentList lays its ElementFlow out with.
    /// </summary>
    public enum ViewType
    {
        Tile,
        Tile3D,
        Carousel,
        CoverFlow
    }
}
