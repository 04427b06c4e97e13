using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// How a ContentList lays out its ElementFlow. The defaults show a CoverFlow, started at the
    /// middle item, through a camera that sees the items; distances are in item widths.
    /// </summary>
    public class ElementFlowSettings
    {
        public ElementFlowSettings()
        {
            View = ViewType.CoverFlow;
            InitialSelection = ItemSelectionMode.Default;
            FrontItemGap = 0.65;
            ItemGap = 0.25;
            TiltAngle = 45;
            PopoutDistance = 0.5;
            Camera = new PerspectiveCamera(new Point3D(0, 0, 4), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0), 60);
            ElementWidth = 300;
            ElementHeight = 200;
            Rows = 3;
            Columns = 3;
            EntryPoint = new Point3D(0, 0, -10);
            EntryAngleAxis = new Vector3D(0, 1, 0);
            ExitPoint = new Point3D(0, 0, 5);
            ExitAngleAxis = new Vector3D(0, 1, 0);
        }

        public ViewType View { get; set; }
        public ItemSelectionMode InitialSelection { get; set; }
        public bool ShowScrollbar { get; set; }

        public double FrontItemGap { get; set; }
        public double ItemGap { get; set; }
        public double TiltAngle { get; set; }
        public double PopoutDistance { get; set; }
        public Camera Camera { get; set; }

        /// <summary>
        /// The size, in pixels, that each item is laid out at before it is put on its plane.
        /// </summary>
        public double ElementWidth { get; set; }
        public double ElementHeight { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }

        public Point3D EntryPoint { get; set; }
        public double EntryAngle { get; set; }
        public Vector3D EntryAngleAxis { get; set; }
        public Point3D ExitPoint { get; set; }
        public double ExitAngle { get; set; }
        public Vector3D ExitAngleAxis { get; set; }
    }
}
