/*
 * Feed category read from a category feed: callback name and display name.
 */
namespace Indigo.Quibbler.Library
{
    public class Category
    {
        public string CallbackName { get; set; }
        public string Name { get; set; }
    }
}
