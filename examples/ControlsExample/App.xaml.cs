using System.Windows;

namespace Indigo.Quibbler.ControlsExample
{
    public partial class App : Application
    {
    }
}
