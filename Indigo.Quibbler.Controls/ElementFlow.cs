using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// The items host of ContentList's ListBox. Each child is painted on a plane of a Viewport3D,
    /// one item width across, and moved to the place CurrentView gives for its index whenever the
    /// selection, the items or the view change. The children themselves are laid out outside the
    /// panel, where only their planes show them. ContentList gives it its settings when it loads,
    /// before it has items.
    /// </summary>
    public class ElementFlow : Panel
    {
        private static readonly Duration AnimationDuration = new Duration(TimeSpan.FromMilliseconds(400));

        private Viewport3D _viewport = new Viewport3D();
        private ContainerUIElement3D _modelContainer = new ContainerUIElement3D();
        private Dictionary<UIElement, ModelUIElement3D> _models = new Dictionary<UIElement, ModelUIElement3D>();
        private List<ModelUIElement3D> _leavingModels = new List<ModelUIElement3D>();
        private ViewStateBase _currentView;
        private int _selectedIndex;
        private bool _isLayoutPending;

        public ElementFlow()
        {
            _viewport.Children.Add(new ModelVisual3D() { Content = new AmbientLight(Colors.White) });
            _viewport.Children.Add(_modelContainer);
            AddVisualChild(_viewport);
            ClipToBounds = true;
            Focusable = true;
            CurrentView = new CoverFlow();
        }

        #region Properties

        public double FrontItemGap { get; set; }
        public double ItemGap { get; set; }
        public double TiltAngle { get; set; }
        public double PopoutDistance { get; set; }
        public bool HideSelection { get; set; }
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

        /// <summary>
        /// The point the items are turned around, in the coordinates of an item's plane.
        /// </summary>
        public Point3D RotationPoint { get; set; }

        public Camera Camera
        {
            get { return _viewport.Camera; }
            set { _viewport.Camera = value; }
        }

        public ViewStateBase CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                _currentView.Owner = this;
            }
        }

        public int VisibleChildrenCount
        {
            get { return InternalChildren.Count; }
        }

        /// <summary>
        /// Setting another index moves the items to their new places and raises
        /// SelectedIndexChanged, then Scrolled, whatever made the move.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
                _LayoutItems();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, EventArgs.Empty);
                if (Scrolled != null)
                    Scrolled(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Events

        public event EventHandler SelectedIndexChanged;
        public event EventHandler<ItemClickedEventArgs> ItemClicked;
        public event EventHandler Scrolled;

        #endregion

        #region Public Methods

        public void Scroll(ScrollDirection direction)
        {
            CurrentView.Scroll(direction);
        }

        public bool CanScroll(ScrollDirection direction)
        {
            return CurrentView.CanScroll(direction);
        }

        /// <summary>
        /// Sends the shown items away to the exit point; the items that come next enter from the
        /// entry point.
        /// </summary>
        public void ClearItems()
        {
            foreach (ModelUIElement3D model in _models.Values)
            {
                _leavingModels.Add(model);
                _Animate(model, ExitPoint.X, ExitPoint.Y, ExitPoint.Z, ExitAngleAxis, ExitAngle,
                    delegate { _leavingModels.Remove(model); _modelContainer.Children.Remove(model); });
            }
            _models.Clear();
        }

        /// <summary>
        /// bindAnyway moves the items to their places even though the selection has not changed;
        /// settingsChanged first fits the planes to new element sizes, and always moves the items.
        /// </summary>
        public void ReBind(bool bindAnyway, bool settingsChanged)
        {
            if (settingsChanged)
            {
                foreach (KeyValuePair<UIElement, ModelUIElement3D> pair in _models)
                {
                    ((GeometryModel3D)pair.Value.Model).Geometry = _CreatePlane();
                    ((GeometryModel3D)pair.Value.Model).Material = _CreateMaterial(pair.Key);
                }
                InvalidateMeasure();
            }
            if (bindAnyway || settingsChanged)
                _LayoutItems();
        }

        #endregion

        #region Layout

        protected override int VisualChildrenCount
        {
            get { return base.VisualChildrenCount + 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == base.VisualChildrenCount)
                return _viewport;
            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(new Size(ElementWidth, ElementHeight));

            Size size = new Size(double.IsInfinity(availableSize.Width) ? ElementWidth : availableSize.Width,
                                 double.IsInfinity(availableSize.Height) ? ElementHeight : availableSize.Height);
            _viewport.Measure(size);
            return size;
        }

        /// <summary>
        /// The children are arranged left of the panel, which clips them away; their planes still
        /// paint them.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Arrange(new Rect(new Point(-ElementWidth - 1, 0), new Size(ElementWidth, ElementHeight)));

            _viewport.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// A new child gets a plane at the entry point; a removed one loses its plane, unless
        /// ClearItems already sent it away.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            UIElement removed = visualRemoved as UIElement;
            if (removed != null && _models.ContainsKey(removed))
            {
                _modelContainer.Children.Remove(_models[removed]);
                _models.Remove(removed);
            }

            UIElement added = visualAdded as UIElement;
            if (added != null && added != _viewport)
            {
                ModelUIElement3D model = new ModelUIElement3D();
                model.Model = new GeometryModel3D(_CreatePlane(), _CreateMaterial(added));
                model.Transform = new Transform3DGroup()
                {
                    Children = new Transform3DCollection()
                    {
                        new RotateTransform3D(new AxisAngleRotation3D(EntryAngleAxis, EntryAngle)),
                        new TranslateTransform3D(EntryPoint.X, EntryPoint.Y, EntryPoint.Z)
                    }
                };
                model.MouseLeftButtonUp += new MouseButtonEventHandler(model_MouseLeftButtonUp);
                _models.Add(added, model);
                _modelContainer.Children.Add(model);
            }

            // The items are moved once for all the children added in one change.
            if (!_isLayoutPending)
            {
                _isLayoutPending = true;
                Dispatcher.BeginInvoke(new Action(_LayoutItems));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A click raises ItemClicked while the selection is still the old one, then selects the
        /// item.
        /// </summary>
        private void model_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int index = -1;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                if (_models.ContainsKey(InternalChildren[i]) && _models[InternalChildren[i]] == sender)
                    index = i;
            }
            if (index < 0)
                return;

            e.Handled = true;
            if (ItemClicked != null)
                ItemClicked(this, new ItemClickedEventArgs(index));
            SelectedIndex = index;
        }

        private void _LayoutItems()
        {
            _isLayoutPending = false;
            if (CurrentView == null)
                return;

            for (int i = 0; i < InternalChildren.Count; i++)
            {
                ModelUIElement3D model;
                if (!_models.TryGetValue(InternalChildren[i], out model))
                    continue;

                Motion motion = CurrentView.GetMotion(i);
                _Animate(model, motion.X, motion.Y, motion.Z, motion.Axis, motion.Angle, null);
            }
            _ApplyRenderingOrder();
        }

        /// <summary>
        /// Leaving planes are drawn first, then the items in the view's order or their own.
        /// </summary>
        private void _ApplyRenderingOrder()
        {
            IEnumerable<int> order = CurrentView.HandlesRenderingOrder ? CurrentView.GetRenderingOrder() : Enumerable.Range(0, InternalChildren.Count);
            _modelContainer.Children.Clear();
            foreach (ModelUIElement3D model in _leavingModels)
                _modelContainer.Children.Add(model);
            foreach (int index in order)
            {
                if (index < InternalChildren.Count && _models.ContainsKey(InternalChildren[index]))
                    _modelContainer.Children.Add(_models[InternalChildren[index]]);
            }
        }

        /// <summary>
        /// Moves the plane to the offset and turns it by angle about axis around RotationPoint; a
        /// zero axis keeps the plane's axis. completed, when given, runs once the move ends.
        /// </summary>
        private void _Animate(ModelUIElement3D model, double x, double y, double z, Vector3D axis, double angle, EventHandler completed)
        {
            Transform3DGroup group = (Transform3DGroup)model.Transform;
            RotateTransform3D rotate = (RotateTransform3D)group.Children[0];
            TranslateTransform3D translate = (TranslateTransform3D)group.Children[1];
            AxisAngleRotation3D rotation = (AxisAngleRotation3D)rotate.Rotation;

            rotate.CenterX = RotationPoint.X;
            rotate.CenterY = RotationPoint.Y;
            rotate.CenterZ = RotationPoint.Z;
            if (axis.LengthSquared > 0)
                rotation.Axis = axis;
            rotation.BeginAnimation(AxisAngleRotation3D.AngleProperty, new DoubleAnimation(angle, AnimationDuration));

            translate.BeginAnimation(TranslateTransform3D.OffsetYProperty, new DoubleAnimation(y, AnimationDuration));
            translate.BeginAnimation(TranslateTransform3D.OffsetZProperty, new DoubleAnimation(z, AnimationDuration));
            DoubleAnimation moveX = new DoubleAnimation(x, AnimationDuration);
            if (completed != null)
                moveX.Completed += completed;
            translate.BeginAnimation(TranslateTransform3D.OffsetXProperty, moveX);
        }

        /// <summary>
        /// A plane one wide and 1 / (ElementWidth / ElementHeight) high, centred on its origin.
        /// </summary>
        private MeshGeometry3D _CreatePlane()
        {
            double halfHeight = (ElementWidth == 0 ? 1 : ElementHeight / ElementWidth) / 2;
            MeshGeometry3D plane = new MeshGeometry3D();
            plane.Positions = new Point3DCollection()
            {
                new Point3D(-0.5, -halfHeight, 0), new Point3D(0.5, -halfHeight, 0),
                new Point3D(0.5, halfHeight, 0), new Point3D(-0.5, halfHeight, 0)
            };
            plane.TextureCoordinates = new PointCollection() { new Point(0, 1), new Point(1, 1), new Point(1, 0), new Point(0, 0) };
            plane.TriangleIndices = new Int32Collection() { 0, 1, 2, 0, 2, 3 };
            return plane;
        }

        /// <summary>
        /// Paints the whole laid out child, empty parts included, on the plane.
        /// </summary>
        private Material _CreateMaterial(UIElement child)
        {
            VisualBrush brush = new VisualBrush(child);
            brush.ViewboxUnits = BrushMappingMode.Absolute;
            brush.Viewbox = new Rect(0, 0, ElementWidth, ElementHeight);
            return new DiffuseMaterial(brush);
        }

        #endregion
    }
}
