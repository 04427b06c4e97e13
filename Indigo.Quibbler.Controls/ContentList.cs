/*
 * Hosts a ListBox whose items panel is an ElementFlow, located by walking the ListBox's visual
 * tree on first use and cached, and exposes its selection, items and view settings as properties.
 * Changes to ItemsSource and Settings are pushed into the ListBox and ElementFlow only once the
 * control has loaded; before that, the Loaded handler applies the current settings. Applying
 * settings copies layout values onto the ElementFlow, picks a view, resets the selection by
 * InitialSelection, rebinds and refreshes the tile scroll bar. ElementFlow selection and click
 * events are relayed as SelectionChanged and SelectionClicked, except while the control itself
 * moves the selection or scrolls a tile view under a suppression flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Indigo.Quibbler.Controls
{
    public partial class ContentList : UserControl
    {
        /// <summary>
        /// Cached result of _GetElementFlowControl; null until the _ElementFlow property is first
        /// read.
        /// </summary>
        private ElementFlow _elementFlowInstance;
        /// <summary>
        /// True only around selection changes and scrolls started by this control, so that
        /// _ElementFlow_SelectedIndexChanged does not relay them as SelectionChanged or
        /// SelectionClicked.
        /// </summary>
        private bool _supressSelectionChangedEvent;
        /// <summary>
        /// Set on the first Loaded so later Loaded events do not attach the same handlers twice.
        /// </summary>
        private bool _handlersAttached;
        
        public ContentList()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ContentList_Loaded);
            this.Initialized += new EventHandler(ContentList_Initialized);
        }

        private void ContentList_Initialized(object sender, EventArgs e)
        {
            this.listBox.ItemsPanel = new ItemsPanelTemplate();
        }

        /// <summary>
        /// Resolves the ElementFlow on first read by walking the visual tree, then returns the
        /// cached instance; the walk needs the ListBox's template to have produced its visual
        /// children.
        /// </summary>
        private ElementFlow _ElementFlow
        {
            get
            {
                if (_elementFlowInstance == null)
                    return _elementFlowInstance = _GetElementFlowControl();
                return _elementFlowInstance;
            }
        }

        /// <summary>
        /// Get reads the ElementFlow's own index; set is ignored before loading and afterwards goes
        /// through _SetSelection, so it raises no SelectionChanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return _ElementFlow.SelectedIndex; }
            set
            {
                if (!this.IsLoaded)
                    return;

                _SetSelection(value);
            }
        }

        public System.Collections.IEnumerable ItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Not a dependency property: it reads and writes the inner ListBox's template directly.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return this.listBox.ItemTemplate; }
            set { this.listBox.ItemTemplate = value; }
        }

        public ElementFlowSettings Settings
        {
            get { return (ElementFlowSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public ImageSource ScrollUpImage
        {
            get { return (ImageSource)GetValue(ScrollUpImageProperty); }
            set { SetValue(ScrollUpImageProperty, value); }
        }

        public ImageSource ScrollUpHoverImage
        {
            get { return (ImageSource)GetValue(ScrollUpHoverImageProperty); }
            set { SetValue(ScrollUpHoverImageProperty, value); }
        }

        public ImageSource ScrollDownImage
        {
            get { return (ImageSource)GetValue(ScrollDownImageProperty); }
            set { SetValue(ScrollDownImageProperty, value); }
        }

        public ImageSource ScrollDownHoverImage
        {
            get { return (ImageSource)GetValue(ScrollDownHoverImageProperty); }
            set { SetValue(ScrollDownHoverImageProperty, value); }
        }

        public double ScrollbarWidth
        {
            get { return (double)GetValue(ScrollbarWidthProperty); }
            set { SetValue(ScrollbarWidthProperty, value); }
        }

        /// <summary>
        /// Static property-changed callback that forwards to the instance method of the same name.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ContentList).OnItemsSourceChanged(e);
        }

        private static void OnSettingsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ContentList).OnSettingsChanged(e);
        }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Items are only cleared once the control has loaded and the ElementFlow is there.
            if (this.IsLoaded)
            {
                _ElementFlow.ClearItems();
            }
            this.listBox.ItemsSource = (System.Collections.IEnumerable)e.NewValue;
            // Before loading, ContentList_Loaded resets the selection when it applies the settings.
            if (!this.IsLoaded)
                return;
            _ResetSelection();
            // With InitialSelection None, _ResetSelection sets no index, so a rebind is requested
            // here; other modes request none.
            if (this.Settings.InitialSelection == ItemSelectionMode.None)
                this._ElementFlow.ReBind(true, false);
            _UpdateScrollbar();
        }

        /// <summary>
        /// Changes before loading are dropped; ContentList_Loaded applies whatever Settings holds
        /// then.
        /// </summary>
        private void OnSettingsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsLoaded)
                return;
            var settings = (ElementFlowSettings)e.NewValue;
            _SetElementFlowSettings(settings);
        }

        private void ContentList_Loaded(object sender, RoutedEventArgs e)
        {
            // Writes the ElementFlow's current index back with the suppression flag set; this is
            // also where the ElementFlow is first resolved on the load path.
            _SetSelection(this.SelectedIndex);

            // Applying settings resets the selection again according to InitialSelection, so it
            // can replace the index set just above.
            if (this.Settings != null)
                _SetElementFlowSettings(this.Settings);

            // Loaded comes again after each unload; the handlers are attached on the first one only.
            if (_handlersAttached)
                return;
            _handlersAttached = true;
            _ElementFlow.SelectedIndexChanged += new EventHandler(_ElementFlow_SelectedIndexChanged);
            _ElementFlow.ItemClicked += new EventHandler<ItemClickedEventArgs>(_ElementFlow_ItemClicked);
            _ElementFlow.Scrolled += new EventHandler(_ElementFlow_Scrolled);
            
            controlBackground.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(
                controlBackground_MouseLeftButtonUp);
            MouseWheel += new System.Windows.Input.MouseWheelEventHandler(control_MouseWheel);

            btnScrollUp.Click += new RoutedEventHandler(btnScrollUp_Click);
            btnScrollDown.Click += new RoutedEventHandler(btnScrollDown_Click);
        }

        /// <summary>
        /// A positive wheel delta scrolls to the previous item and a negative one to the next, e.g.
        /// Delta 120 gives Previous and -120 gives Next; zero does nothing.
        /// </summary>
        private void control_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta == 0)
                return;

            var direction = (e.Delta > 0) ? ScrollDirection.Previous : ScrollDirection.Next;
            _ElementFlow.Focus();

            // In Carousel and CoverFlow, scrolling is not suppressed, so the selection changes it
            // causes are reported as SelectionChanged.
            if (Settings.View == ViewType.Carousel || Settings.View == ViewType.CoverFlow)
            {
                _ElementFlow.Scroll(direction);
                return;
            }

            // Tile views scroll with the flag set, so any SelectedIndexChanged raised during the
            // scroll is not relayed.
            lock (this)
            {
                _supressSelectionChangedEvent = true;
                _ElementFlow.Scroll(direction);
                _supressSelectionChangedEvent = false;
            }
        }

        /// <summary>
        /// A click on the background puts the selection back to the InitialSelection position, the
        /// same way a new items source does.
        /// </summary>
        private void controlBackground_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.IsLoaded)
                return;

            if (Settings == null)
                return;
            _ResetSelection();
            if (Settings.InitialSelection == ItemSelectionMode.None)
                this._ElementFlow.ReBind(true, false);
        }

        #region ElementFlow Events

        /// <summary>
        /// Relays the ElementFlow's selection change unless the flag is set; in Tile view a
        /// selection change also counts as a click, so SelectionClicked follows SelectionChanged.
        /// </summary>
        private void _ElementFlow_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_supressSelectionChangedEvent)
            {
                _RaiseSelectionChanged();
                if (this.Settings.View == ViewType.Tile)
                {
                    _RaiseSelectionClicked();
                }
            }
        }

        /// <summary>
        /// Only a click on the item that is already selected raises SelectionClicked.
        /// </summary>
        private void _ElementFlow_ItemClicked(object sender, ItemClickedEventArgs e)
        {
            if (e.ItemIndex == _ElementFlow.SelectedIndex)
                _RaiseSelectionClicked();
        }

        /// <summary>
        /// Keeps the scroll buttons' enabled look in step with the ElementFlow's position.
        /// </summary>
        private void _ElementFlow_Scrolled(object sender, EventArgs e)
        {
            _UpdateScrollbar();
        }

        /// <summary>
        /// Does nothing without an items source; the scroll moves with the suppression flag set, so
        /// no selection events are raised.
        /// </summary>
        private void btnScrollDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemsSource != null)
                lock (this)
                {
                    _supressSelectionChangedEvent = true;
                    _ElementFlow.Scroll(ScrollDirection.Next);
                    _supressSelectionChangedEvent = false;
                }
        }

        /// <summary>
        /// Mirror of btnScrollDown_Click for the previous direction.
        /// </summary>
        private void btnScrollUp_Click(object sender, RoutedEventArgs e)
        {
            if (this.ItemsSource != null)
                lock (this)
                {
                    _supressSelectionChangedEvent = true;
                    _ElementFlow.Scroll(ScrollDirection.Previous);
                    _supressSelectionChangedEvent = false;
                }
        }
        #endregion

        #region Events

        public event EventHandler SelectionChanged;

        private void _RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        public event EventHandler SelectionClicked;

        private void _RaiseSelectionClicked()
        {
            if (SelectionClicked != null)
                SelectionClicked(this, new EventArgs());
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Follows only the first child at each level until it meets an ElementFlow, so the
        /// ElementFlow must lie on that first-child chain; VisualTreeHelper.GetChild throws once it
        /// reaches an element with no children.
        /// </summary>
        private ElementFlow _GetElementFlowControl()
        {
            System.Windows.DependencyObject child = VisualTreeHelper.GetChild(listBox, 0);
            while (!(child is ElementFlow))
                child = VisualTreeHelper.GetChild(child, 0);

            return child as ElementFlow;
        }

        /// <summary>
        /// Copies gap, tilt, camera, size, grid and entry/exit values onto the ElementFlow,
        /// replaces its view, then resets the selection and rebinds, all inside one lock; the
        /// scroll bar is refreshed afterwards because its visibility depends on the new view.
        /// </summary>
        private void _SetElementFlowSettings(ElementFlowSettings settings)
        {
            bool bindAnyway;
            lock (this)
            {
                _ElementFlow.FrontItemGap = settings.FrontItemGap;
                _ElementFlow.ItemGap = settings.ItemGap;
                _ElementFlow.TiltAngle = settings.TiltAngle;
                _ElementFlow.PopoutDistance = settings.PopoutDistance;
                _ElementFlow.Camera = settings.Camera;

                _ElementFlow.ElementWidth = settings.ElementWidth;
                _ElementFlow.ElementHeight = settings.ElementHeight;
                _ElementFlow.Rows = settings.Rows;
                _ElementFlow.Columns = settings.Columns;

                _ElementFlow.EntryPoint = settings.EntryPoint;
                _ElementFlow.EntryAngle = settings.EntryAngle;
                _ElementFlow.EntryAngleAxis = settings.EntryAngleAxis;
                _ElementFlow.ExitPoint = settings.ExitPoint;
                _ElementFlow.ExitAngle = settings.ExitAngle;
                _ElementFlow.ExitAngleAxis = settings.ExitAngleAxis;

                // Any View other than Tile, Tile3D or Carousel falls to CoverFlow; each call
                // creates a new view object.
                switch (settings.View)
                {
                    case ViewType.Tile:
                        _ElementFlow.CurrentView = new Tile();
                        break;
                    case ViewType.Tile3D:
                        _ElementFlow.CurrentView = new Tile3D();
                        break;
                    case ViewType.Carousel:
                        _ElementFlow.CurrentView = new Carousel();
                        break;
                    default:
                        _ElementFlow.CurrentView = new CoverFlow();
                        break;
                }
                // The first ReBind argument is true only for InitialSelection None, the one mode
                // in which _ResetSelection sets no index.
                bindAnyway = settings.InitialSelection == ItemSelectionMode.None;
                _ResetSelection();
                _ElementFlow.ReBind(bindAnyway, true);
            }

            _UpdateScrollbar();
        }

        private void _SetSelection(int newIndex)
        {
            lock (this)
            {
                _supressSelectionChangedEvent = true;
                _ElementFlow.SelectedIndex = newIndex;
                _supressSelectionChangedEvent = false;
            }
        }

        /// <summary>
        /// Turns InitialSelection into an index: with 7 items FirstItem gives 0, CenterItem 7/2 = 3
        /// and LastItem 6; with no items CenterItem gives 0 and LastItem -1. Default defers to the
        /// view, and None leaves the selection unchanged.
        /// </summary>
        private void _ResetSelection()
        {
            if (Settings.InitialSelection != ItemSelectionMode.None)
            {
                switch (Settings.InitialSelection)
                {
                    case ItemSelectionMode.FirstItem:
                        _SetSelection(0);
                        break;
                    case ItemSelectionMode.CenterItem:
                        _SetSelection(this.listBox.Items.Count / 2);
                        break;
                    case ItemSelectionMode.LastItem:
                        _SetSelection(this.listBox.Items.Count - 1);
                        break;
                    case ItemSelectionMode.Default:
                        _SetSelection(_GetDefaultSelection(this.Settings.View));
                        break;
                }
            }
        }

        /// <summary>
        /// CoverFlow and Carousel start on the middle item, e.g. 10 items give 5; tile views and
        /// any other view start at 0.
        /// </summary>
        private int _GetDefaultSelection(ViewType view)
        {
            switch (view)
            {
                case ViewType.CoverFlow:
                case ViewType.Carousel:
                    return listBox.Items.Count / 2;
                case ViewType.Tile:
                case ViewType.Tile3D:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The scroll bar is collapsed with no items source, no settings, or a Carousel or
        /// CoverFlow view; otherwise ShowScrollbar decides.
        /// </summary>
        private void _UpdateScrollbar()
        {
            if (this.ItemsSource == null
                || this.Settings == null
                || this.Settings.View == ViewType.Carousel
                || this.Settings.View == ViewType.CoverFlow)
            {
                scrollBar.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            scrollBar.Visibility = Settings.ShowScrollbar ? Visibility.Visible : Visibility.Collapsed;

            if (Settings.ShowScrollbar)
            {
                var canScrollUp = this._ElementFlow.CanScroll(ScrollDirection.Previous);
                // A button that cannot scroll is dimmed to a quarter opacity and stops taking
                // clicks, so it needs no disabled state.
                btnScrollUp.Opacity = canScrollUp ? 1 : .25;
                btnScrollUp.IsHitTestVisible = canScrollUp;

                var canScrollDown = this._ElementFlow.CanScroll(ScrollDirection.Next);
                btnScrollDown.Opacity = canScrollDown ? 1 : .25;
                btnScrollDown.IsHitTestVisible = canScrollDown;
            }
        }

        #endregion

        /// <summary>
        /// Default is null; its change callback clears and rebinds the ElementFlow once loaded.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable), typeof(ContentList),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));

        /// <summary>
        /// The default is a single ElementFlowSettings object created at registration and shared by
        /// every ContentList that sets no Settings of its own.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(ElementFlowSettings), typeof(ContentList),
                new UIPropertyMetadata(new ElementFlowSettings(), new PropertyChangedCallback(OnSettingsChanged)));

        /// <summary>
        /// The scroll image properties have no change callback; this class never reads them.
        /// </summary>
        public static readonly DependencyProperty ScrollUpImageProperty =
            DependencyProperty.Register("ScrollUpImage", typeof(ImageSource), typeof(ContentList),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ScrollUpHoverImageProperty =
            DependencyProperty.Register("ScrollUpHoverImage", typeof(ImageSource), typeof(ContentList),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ScrollDownImageProperty =
            DependencyProperty.Register("ScrollDownImage", typeof(ImageSource), typeof(ContentList),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ScrollDownHoverImageProperty =
            DependencyProperty.Register("ScrollDownHoverImage", typeof(ImageSource), typeof(ContentList),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Default width is 30; like the images, this class never reads it.
        /// </summary>
        public static readonly DependencyProperty ScrollbarWidthProperty =
            DependencyProperty.Register("ScrollbarWidth", typeof(double), typeof(ContentList),
                new UIPropertyMetadata((double)30));

    }
}
