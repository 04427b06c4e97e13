/*
 * Shows a two-level list on a canvas: first the master items, then, once one is clicked, the
 * details for it under a header that holds the clicked item. Items enter and leave one at a time.
 * Each step reuses a shared storyboard resource whose Completed handler starts the next step, so
 * entry adds items from the first onward and exit removes them from the last backward. A master
 * click switches _currentMode, removes the master items, shows the header and raises
 * DetailsItemsRequired; details appear once DetailsItemsSource is assigned. A header click runs
 * the reverse: details leave, the header hides and the master items enter again, while resizing
 * clears the canvas and restarts the current level.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Indigo.Quibbler.Controls
{
    /// <summary>
    /// Event data for DetailsItemsRequired and DetailsItemSelected: the data item concerned and the
    /// mode current when the event was raised. In the shown flow both events are raised while
    /// _currentMode is DetailsMode, because a master click sets it before the header appears.
    /// </summary>
    public class AccorionItemSelectedEventArgs : EventArgs
    {
        public object DataItem { get; set; }
        public AccordionMode ItemMode { get; set; }


        public AccorionItemSelectedEventArgs(object dataItem, AccordionMode mode)
        {
            DataItem = dataItem;
            ItemMode = mode;
        }
    }



    public partial class Accordion : UserControl
    {
        /// <summary>
        /// Level being shown or being moved to. Click handlers set it before the exit sequence
        /// starts, so while items are leaving it already names the level that will enter next;
        /// entry, exit, height and source choice all branch on it.
        /// </summary>
        private AccordionMode _currentMode;
        /// <summary>
        /// Data item of the last clicked master item; it becomes the header's content and the
        /// DataItem of DetailsItemsRequired.
        /// </summary>
        private object _selectedMasterItem;



        #region Dependency properties

        /// <summary>
        /// Every reader casts this value to object[], so it must be an array or null. Assigning it
        /// resets to master mode, clears the canvas and starts the entry sequence.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MasterItemsSourceProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "MasterItemsSource",
                                            typeof(System.Collections.IEnumerable),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null, OnMasterItemsSourceChanged));

        public System.Collections.IEnumerable MasterItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(MasterItemsSourceProperty); }
            set { SetValue(MasterItemsSourceProperty, value); }
        }



        /// <summary>
        /// Also read as object[]. The control itself only resets it to null on a master click;
        /// assigning a value starts the details entry sequence, which is how details appear after
        /// DetailsItemsRequired is raised.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DetailsItemsSourceProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "DetailsItemsSource",
                                            typeof(System.Collections.IEnumerable),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null, OnDetailsItemsSourceChanged));

        public System.Collections.IEnumerable DetailsItemsSource
        {
            get { return (System.Collections.IEnumerable)GetValue(DetailsItemsSourceProperty); }
            set { SetValue(DetailsItemsSourceProperty, value); }
        }



        /// <summary>
        /// Copied into header.ContentTemplate on change, so it applies at once to the header, whose
        /// content is the selected master item.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HeaderTemplateProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "HeaderTemplate",
                                            typeof(System.Windows.DataTemplate),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null, OnHeaderTemplateChanged));

        public System.Windows.DataTemplate HeaderTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }



        /// <summary>
        /// No change callback: the template is read when each master item is created, so a change
        /// reaches only items added afterwards.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MasterItemTemplateProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "MasterItemTemplate",
                                            typeof(System.Windows.DataTemplate),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null));

        public System.Windows.DataTemplate MasterItemTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(MasterItemTemplateProperty); }
            set { SetValue(MasterItemTemplateProperty, value); }
        }



        /// <summary>
        /// Like MasterItemTemplate, read only when each details item is created.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DetailsItemTemplateProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "DetailsItemTemplate",
                                            typeof(System.Windows.DataTemplate),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null));

        public System.Windows.DataTemplate DetailsItemTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(DetailsItemTemplateProperty); }
            set { SetValue(DetailsItemTemplateProperty, value); }
        }



        /// <summary>
        /// Copied into loadingMessage.ContentTemplate; while it is null the loading message is not
        /// made visible when details are awaited.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LoadingMessageTemplateProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "LoadingMessageTemplate",
                                            typeof(System.Windows.DataTemplate),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(null, OnLoadingMessageTemplateChanged));

        public System.Windows.DataTemplate LoadingMessageTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(LoadingMessageTemplateProperty); }
            set { SetValue(LoadingMessageTemplateProperty, value); }
        }



        /// <summary>
        /// Minimum height of a master row, default 30; _GetOptimalHeight stretches rows beyond it
        /// when all of them fit in rowContent.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MasterItemHeightProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "MasterItemHeight",
                                            typeof(double),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata((double)30));


        public double MasterItemHeight
        {
            get { return (double)GetValue(MasterItemHeightProperty); }
            set { SetValue(MasterItemHeightProperty, value); }
        }



        /// <summary>
        /// Fixed height of each details row, default 30; unlike master rows it is never stretched.
        /// </summary>
        public static readonly System.Windows.DependencyProperty DetailsItemHeightProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "DetailsItemHeight",
                                            typeof(double),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata((double)30));

        public double DetailsItemHeight
        {
            get { return (double)GetValue(DetailsItemHeightProperty); }
            set { SetValue(DetailsItemHeightProperty, value); }
        }



        /// <summary>
        /// Written into the header appear storyboard as the target value of its height keyframe.
        /// </summary>
        public static readonly System.Windows.DependencyProperty HeaderHeightProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "HeaderHeight",
                                            typeof(double),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata((double)30));

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }



        /// <summary>
        /// Default 200 ms. It becomes the key time of the final keyframes of the entry and exit
        /// storyboards, and the next item starts only when the storyboard completes.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AnimationDurationProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "AnimationDuration",
                                            typeof(TimeSpan),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(new TimeSpan(0, 0, 0, 0, 200)));

        public TimeSpan AnimationDuration
        {
            get { return (TimeSpan)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }



        /// <summary>
        /// Fraction of the overflow height, used by absolute value: 0 is the top and 1 the bottom.
        /// </summary>
        public static readonly System.Windows.DependencyProperty VerticalScrollPositionProperty =
                                    System.Windows.DependencyProperty.Register(
                                            "VerticalScrollPosition",
                                            typeof(double),
                                            typeof(Accordion),
                                            new System.Windows.UIPropertyMetadata(0d, OnVerticalScrollPositionChanged));

        public double VerticalScrollPosition
        {
            get { return (double)GetValue(VerticalScrollPositionProperty); }
            set { SetValue(VerticalScrollPositionProperty, value); }
        }



        /// <summary>
        /// Static change callbacks forward to the instance overloads below; the properties are
        /// registered on Accordion, so o is an Accordion.
        /// </summary>
        private static void OnMasterItemsSourceChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (o as Accordion).OnMasterItemsSourceChanged(e);
        }

        private static void OnDetailsItemsSourceChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (o as Accordion).OnDetailsItemsSourceChanged(e);
        }

        private static void OnHeaderTemplateChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (o as Accordion).OnHeaderTemplateChanged(e);
        }

        private static void OnLoadingMessageTemplateChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (o as Accordion).OnLoadingMessageTemplateChanged(e);
        }

        private static void OnVerticalScrollPositionChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            (o as Accordion).OnVerticalScrollPositionChanged(e);
        }

        private void OnMasterItemsSourceChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // current mode always be AccordionMode.MasterMode when MasterItemsSource is assigned, 
            // but maybe AccordionMode.DetailsMode when DetailsItemsSource is assigned.
            _currentMode = AccordionMode.MasterMode;
            // Clearing first makes Children.Count zero, which the entry sequence uses as the index
            // of the next item to add.
            container.Children.Clear();

            // add master item one by one with entering animation
            object[] masterItemSource = (object[])MasterItemsSource;
            // Only the first item is added here; sbItemEntry_Completed adds the rest one by one. A
            // null or empty source leaves the canvas empty and never reaches _OnAllItemsAdded.
            if (masterItemSource != null && masterItemSource.Length > 0)
            {
                _AddItemWithAnimation(masterItemSource[0]);
            }
        }

        /// <summary>
        /// Does not clear the canvas; it relies on the exit sequence having removed the master
        /// items before details arrive. The null written on a master click also lands here,
        /// collapsing the loading message and adding nothing.
        /// </summary>
        private void OnDetailsItemsSourceChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // for clearing ugly flashing loading message
            loadingMessage.Visibility = System.Windows.Visibility.Collapsed;

            // add detail item one by one with entering animation
            object[] detailsItemSource = (object[])DetailsItemsSource;
            if(detailsItemSource != null && detailsItemSource.Length > 0)
            {
                _AddItemWithAnimation(detailsItemSource[0]);
            }
        }

        private void OnHeaderTemplateChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            header.ContentTemplate = e.NewValue as System.Windows.DataTemplate;
        }

        private void OnLoadingMessageTemplateChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            loadingMessage.ContentTemplate = e.NewValue as System.Windows.DataTemplate;
        }

        private void OnVerticalScrollPositionChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // positioning the vertical scroller
            if (scrollViewer.ScrollableHeight <= 0)
            {
                scrollViewer.ScrollToTop();
            }
            // Example: a 500-high container in a 300-high viewer with position 0.5 scrolls to (500
            // - 300) * 0.5 = 100.
            double verticalOffset = (container.ActualHeight - scrollViewer.ActualHeight) * Math.Abs((double)e.NewValue);
            scrollViewer.ScrollToVerticalOffset(verticalOffset);
        }

        #endregion



        #region Constructions

        public Accordion()
        {
            InitializeComponent();
            Loaded += new System.Windows.RoutedEventHandler(AccordionControl_Loaded);
        }


        private void AccordionControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Attached only once the control has loaded, so size changes from the first layout
            // don't clear and restart the items.
            container.SizeChanged += new System.Windows.SizeChangedEventHandler(container_SizeChanged);
            SizeChanged += new System.Windows.SizeChangedEventHandler(Accordion_SizeChanged);
        }

        #endregion



        #region Event Handlers - Mouse

        /// <summary>
        /// Attached by _OnAllItemsAdded only after all details have entered. It removes itself so
        /// further header clicks during the exit do nothing, and the master items return once the
        /// header has hidden.
        /// </summary>
        private void header_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _currentMode = AccordionMode.MasterMode;
            header.MouseLeftButtonUp -= header_MouseLeftButtonUp;
            _BeginRemoveItemWithAnimation();
        }

        /// <summary>
        /// The clicked ContentControl's Content is the master data item. Switching to DetailsMode
        /// before the exit makes _OnAllItemsRemoved show the header instead of hiding it.
        /// </summary>
        private void masterItem_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _currentMode = AccordionMode.DetailsMode;
            _selectedMasterItem = (sender as ContentControl).Content;
            // The last item's details are dropped, so a resize before the new ones come shows none.
            SetCurrentValue(DetailsItemsSourceProperty, null);
            _BeginRemoveItemWithAnimation();
        }

        /// <summary>
        /// Raises DetailsItemSelected with the clicked details data item; the view itself does not
        /// change.
        /// </summary>
        private void detailsItem_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _RaiseDetailsItemSelected((sender as ContentControl).Content);
        }

        #endregion



        #region Event Handlers - Storyboard

        /// <summary>
        /// Children.Count is both the number of items already entered and the index of the next
        /// one. With three items, completions at counts 1 and 2 add items 1 and 2, and the
        /// completion at count 3 finishes the level.
        /// </summary>
        private void sbItemEntry_Completed(object sender, System.EventArgs e)
        {
            object[] itemSource = (_currentMode == AccordionMode.MasterMode) ?
                                                (object[])MasterItemsSource : (object[])DetailsItemsSource;
            if (container.Children.Count < itemSource.Length)
            {
                _AddItemWithAnimation(itemSource[container.Children.Count]);
            }
            else
            {
                _OnAllItemsAdded();
            }
        }

        /// <summary>
        /// Click handlers are attached only after the whole level has entered, so no click can
        /// start a transition mid-entry. Each item first loses both handlers, so repeated calls,
        /// such as after a resize restart, never stack them.
        /// </summary>
        private void _OnAllItemsAdded()
        {
            // add click event handlers for all items
            foreach (ContentControl item in container.Children)
            {
                item.MouseLeftButtonUp -= masterItem_MouseLeftButtonUp;
                item.MouseLeftButtonUp -= detailsItem_MouseLeftButtonUp;
                // A master click leads into details; a details click only raises
                // DetailsItemSelected.
                if (_currentMode == AccordionMode.MasterMode)
                {
                    item.MouseLeftButtonUp += masterItem_MouseLeftButtonUp;
                }
                else
                {
                    item.MouseLeftButtonUp += detailsItem_MouseLeftButtonUp;
                }
            }

            // when all details items are shown, user can push them back to the header
            if (_currentMode == AccordionMode.DetailsMode)
            {
                header.MouseLeftButtonUp += new MouseButtonEventHandler(header_MouseLeftButtonUp);
            }
        }

        /// <summary>
        /// Removes the child that just animated out, the last one, and goes on with the
        /// next-to-last until the canvas is empty.
        /// </summary>
        private void sbItemExit_Completed(object sender, System.EventArgs e)
        {
            int lastIndex = container.Children.Count - 1;
            if (lastIndex >= 0 && container.Children.Count > 0)
            {
                container.Children.RemoveAt(lastIndex);
            }
            if (container.Children.Count > 0)
            {
                _RemoveItemWithAnimation();
            }
            else
            {
                _OnAllItemsRemoved();
            }
        }

        /// <summary>
        /// End of an exit. Master mode means details left, so the header hides and the master items
        /// re-enter afterwards. Details mode means master items left, so the header shows the
        /// selected item and the loading message appears if a template is set.
        /// </summary>
        private void _OnAllItemsRemoved()
        {
            // Resetting between levels means the next level starts scrolled to the top.
            _ResetScroller();
            if (_currentMode == AccordionMode.MasterMode)
            {
                _HideHeaderWithAnimation();
            }
            else
            {
                _ShowHeaderWithAnimation(_selectedMasterItem);
                if (LoadingMessageTemplate != null)
                {
                    loadingMessage.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Details are requested only once the header is fully shown, so an assignment of
        /// DetailsItemsSource starts entry into an empty canvas.
        /// </summary>
        private void sbHeaderAppear_Completed(object sender, System.EventArgs e)
        {
            _RaiseDetailsItemsRequired(_selectedMasterItem);
        }

        /// <summary>
        /// Master items start entering only after the header has finished hiding.
        /// </summary>
        private void sbHeaderDisappear_Completed(System.Object sender, System.EventArgs e)
        {
            //for clearing ugly flashing loading message
            loadingMessage.Visibility = System.Windows.Visibility.Collapsed;

            //add master items
            object[] masterItemSource = (object[])MasterItemsSource;
            if (masterItemSource != null && masterItemSource.Length > 0)
            {
                _AddItemWithAnimation(masterItemSource[0]);
            }
        }

        #endregion



        #region Event Handlers - Size changed

        private void container_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // keeping width of all the items to make them in a straight row
            if (e.WidthChanged)
            {
                foreach (ContentControl item in container.Children)
                {
                    // New items take container.ActualWidth when created; this keeps the existing
                    // ones in step after a width change.
                    item.Width = container.ActualWidth;
                }
            }
            // visible the vertical scroller when the items heigher than the accordion
            if (e.HeightChanged)
            {
                scroller.Visibility = (scrollViewer.ScrollableHeight > 0) ?
                                                    System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Restarts the current level from its first item at the new size, so item widths and the
        /// master row heights from _GetOptimalHeight are recomputed.
        /// </summary>
        private void Accordion_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // we must reload data when the Accordion resized, and I donn't know way
            container.Children.Clear();
            object[] itemSource = (_currentMode == AccordionMode.MasterMode) ?
                                                    (object[])MasterItemsSource : (object[])DetailsItemsSource;
            if (itemSource != null && itemSource.Length > 0)
            {
                _AddItemWithAnimation(itemSource[0]);
            }
        }

        #endregion



        #region Events

        /// <summary>
        /// Raised after the header has appeared for a clicked master item, with that item as
        /// DataItem. Details appear only when DetailsItemsSource is then assigned.
        /// </summary>
        public event EventHandler<AccorionItemSelectedEventArgs> DetailsItemsRequired;
        /// <summary>
        /// Raised when a details item is clicked, once all details have entered; DataItem is the
        /// details item.
        /// </summary>
        public event EventHandler<AccorionItemSelectedEventArgs> DetailsItemSelected;



        private void _RaiseDetailsItemsRequired(object masterDataItem)
        {
            if (DetailsItemsRequired != null)
            {
                DetailsItemsRequired(this, new AccorionItemSelectedEventArgs(masterDataItem, _currentMode));
            }
        }

        private void _RaiseDetailsItemSelected(object masterDataItem)
        {
            if (DetailsItemSelected != null)
            {
                DetailsItemSelected(this, new AccorionItemSelectedEventArgs(masterDataItem, _currentMode));
            }
        }

        #endregion



        #region Item animation

        /// <summary>
        /// Adds dataItem as the next child, starting at 0.2 opacity, and slides it down from one
        /// row above its slot into place. ZIndex 9999 - index keeps earlier items above later ones,
        /// so each new item emerges from under its predecessor. Example in details mode with height
        /// 30: the third item (index 2) starts at top 30, animates to 60, and the container grows
        /// to 90.
        /// </summary>
        private void _AddItemWithAnimation(object dataItem)
        {
            // calculating index and the default place of the item
            int index = container.Children.Count;
            double defaultLeft = 0d;

            // creating item with initialize stetas
            ContentControl item = new ContentControl();
            item.Content = dataItem;
            item.Opacity = 0.2;
            item.Width = container.ActualWidth;
            item.SetValue(System.Windows.Controls.Panel.ZIndexProperty, 9999 - index);
            item.SetValue(System.Windows.Controls.Canvas.LeftProperty, defaultLeft);
            container.Children.Add(item);

            // creating animation and target it to the item
            Storyboard sb = FindResource("sbItemEntry") as Storyboard;
            // One shared storyboard resource: its animations are retargeted at each new item, with
            // child 0 used as the top animation and child 1 as the opacity animation.
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames topAnimation = sb.Children[0] as DoubleAnimationUsingKeyFrames;
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames opacityAnimation = sb.Children[1] as DoubleAnimationUsingKeyFrames;
            System.Windows.Media.Animation.Storyboard.SetTarget(topAnimation, item);
            System.Windows.Media.Animation.Storyboard.SetTarget(opacityAnimation, item);
            // Key times are rewritten on every call, so a changed AnimationDuration takes effect
            // from the next item.
            topAnimation.KeyFrames[0].KeyTime = AnimationDuration;
            opacityAnimation.KeyFrames[1].KeyTime = AnimationDuration;

            // this Accordion control have two row levels: master mode and details mode
            if (_currentMode == AccordionMode.MasterMode) //master item position
            {
                // Master rows may be taller than MasterItemHeight when they all fit in rowContent.
                double itemHeight = _GetOptimalHeight(MasterItemHeight, MasterItemsSource);
                item.ContentTemplate = MasterItemTemplate;
                item.SetValue(System.Windows.Controls.Canvas.TopProperty, (index - 1) * itemHeight);
                topAnimation.KeyFrames[0].Value = index * itemHeight + defaultLeft;
                // The canvas height includes the new item, so the scroll viewer sees the list grow
                // as items enter.
                container.Height = (index + 1) * itemHeight;
            }
            else //details item position
            {
                item.ContentTemplate = DetailsItemTemplate;
                item.SetValue(System.Windows.Controls.Canvas.TopProperty, (index - 1) * DetailsItemHeight);
                topAnimation.KeyFrames[0].Value = index * DetailsItemHeight + defaultLeft;
                container.Height = (index + 1) * DetailsItemHeight;

            }

            // add compeleted event handler and starting the animation
            sb.Completed -= sbItemEntry_Completed;
            // Removing before adding keeps exactly one Completed subscription on the shared
            // storyboard, however many items it animates.
            sb.Completed += sbItemEntry_Completed;
            sb.Begin();
        }

        /// <summary>
        /// Animates the last child out. The leaving level is the opposite of _currentMode, since
        /// the mode was switched before the exit began. With no children it goes straight to
        /// _OnAllItemsRemoved.
        /// </summary>
        private void _RemoveItemWithAnimation()
        {
            // calculating index and the exiting top by manual magic
            double defaultTop = 5d;
            int index = container.Children.Count - 1;
            if (index < 0)
            {
                _OnAllItemsRemoved();
                return;
            }

            // getting item 
            System.Windows.UIElement item = container.Children[index];

            // creating animation and target it to the item
            Storyboard sb = FindResource("sbItemExit") as Storyboard;
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames topAnimation = sb.Children[0] as DoubleAnimationUsingKeyFrames;
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames opacityAnimation = sb.Children[1] as DoubleAnimationUsingKeyFrames;
            System.Windows.Media.Animation.Storyboard.SetTarget(topAnimation, item);
            System.Windows.Media.Animation.Storyboard.SetTarget(opacityAnimation, item);
            // The leaving items are details in master mode and master items in details mode.
            topAnimation.KeyFrames[0].Value = (index - 1) * ((_currentMode == AccordionMode.MasterMode) ?
                                                DetailsItemHeight : _GetOptimalHeight(MasterItemHeight, MasterItemsSource)) + defaultTop;
            topAnimation.KeyFrames[0].KeyTime = AnimationDuration;
            // The exit storyboard's opacity end is keyframe 0, where the entry storyboard uses
            // keyframe 1.
            opacityAnimation.KeyFrames[0].KeyTime = AnimationDuration;

            // this Accordion control have two level: header and content which have master mode and details mode
            if (_currentMode == AccordionMode.MasterMode) // master item position
            {
                // Shrinks the canvas to leave out the leaving item. Example: index 3 with details
                // height 30 gives 90, while the item moves toward top 2 * 30 + 5 = 65.
                container.Height = index * DetailsItemHeight;
            }
            else //details item position
            {
                double itemHeight = _GetOptimalHeight(MasterItemHeight, MasterItemsSource);
                container.Height = index * itemHeight;
            }

            //add compeleted event handler and starting the animation
            sb.Completed -= sbItemExit_Completed;
            sb.Completed += sbItemExit_Completed;
            sb.Begin();
        }

        //remove event handlers and begin remove items one by one
        private void _BeginRemoveItemWithAnimation()
        {
            // Detaching clicks first stops a second click from starting another exit while this
            // one runs.
            foreach (ContentControl item in container.Children)
            {
                item.MouseLeftButtonUp -= masterItem_MouseLeftButtonUp;
                item.MouseLeftButtonUp -= detailsItem_MouseLeftButtonUp;
            }
            _RemoveItemWithAnimation();
        }

        #endregion



        #region Header animation

        /// <summary>
        /// Puts the selected master item in the header, starts it invisible, and sets the target of
        /// the storyboard's child 1 height keyframe to HeaderHeight before beginning. Completion
        /// raises DetailsItemsRequired.
        /// </summary>
        private void _ShowHeaderWithAnimation(object dataItem)
        {
            header.Content = dataItem;
            header.Opacity = 0;

            System.Windows.Media.Animation.Storyboard sb = FindResource("sbHeaderAppear") as System.Windows.Media.Animation.Storyboard;
            System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames heightAnimation = sb.Children[1] as DoubleAnimationUsingKeyFrames;
            heightAnimation.KeyFrames[0].Value = HeaderHeight;

            sb.Completed -= sbHeaderAppear_Completed;
            sb.Completed += sbHeaderAppear_Completed;
            sb.Begin();
        }

        /// <summary>
        /// Its completion brings the master items back in.
        /// </summary>
        private void _HideHeaderWithAnimation()
        {
            System.Windows.Media.Animation.Storyboard sb = FindResource("sbHeaderDisappear") as System.Windows.Media.Animation.Storyboard;
            sb.Completed -= sbHeaderDisappear_Completed;
            sb.Completed += sbHeaderDisappear_Completed;
            sb.Begin();
        }

        #endregion



        #region Methods

        private void _ResetScroller()
        {
            scrollViewer.ScrollToTop();
            scroller.Value = 0;
        }

        /// <summary>
        /// Stretches master rows to fill rowContent when they fit, and otherwise keeps the given
        /// minimum. Example with rowContent 300 high and height 30: 5 items need 150, so each gets
        /// 60; 12 items need 360, so each stays 30. A null or empty source returns the given
        /// height.
        /// </summary>
        private double _GetOptimalHeight(double itemHeight, System.Collections.IEnumerable itemSource)
        {
            object[] itemList = (object[])itemSource;
            if (itemList == null || itemList.Length == 0)
            {
                return itemHeight;
            }
            if (itemHeight * itemList.Length > rowContent.ActualHeight)
            {
                return itemHeight;
            }
            else
            {
                return rowContent.ActualHeight / itemList.Length;
            }
        }

        #endregion
    }
}
