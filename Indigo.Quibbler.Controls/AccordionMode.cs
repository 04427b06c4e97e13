namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// The level an Accordion shows; it starts with the master items.
    /// </summary>
    public enum AccordionMode
    {
        MasterMode,
        DetailsMode
    }
}
