using System;
using System.Collections.Generic;
using System.Windows;
using Indigo.Quibbler.Controls;

namespace Indigo.Quibbler.ControlsExample
{
    /// <summary>
    /// An Accordion of categories whose stories are handed over when asked for, and a ContentList
    /// of the same stories in a CoverFlow.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Dictionary<string, object[]> _stories = new Dictionary<string, object[]>()
        {
            { "World", new object[] { "Summit ends with climate pledge", "Floods cut off river towns", "New rail link opens" } },
            { "Business", new object[] { "Markets rally on rate cut", "Carmaker recalls electric models" } },
            { "Sports", new object[] { "City win the cup", "Marathon record falls", "Tennis star retires" } }
        };

        public MainWindow()
        {
            InitializeComponent();
            // The Accordion sizes its items to its container, which has a width only once loaded.
            accordion.Loaded += new RoutedEventHandler(accordion_Loaded);
            accordion.DetailsItemsRequired += new EventHandler<AccorionItemSelectedEventArgs>(accordion_DetailsItemsRequired);
            accordion.DetailsItemSelected += new EventHandler<AccorionItemSelectedEventArgs>(accordion_DetailsItemSelected);

            // The ContentList reaches its ElementFlow only once it is loaded.
            contentList.Loaded += new RoutedEventHandler(contentList_Loaded);
            contentList.SelectionChanged += new EventHandler(contentList_SelectionChanged);
            contentList.SelectionClicked += new EventHandler(contentList_SelectionClicked);
        }

        private void accordion_Loaded(object sender, RoutedEventArgs e)
        {
            accordion.MasterItemsSource = new object[] { "World", "Business", "Sports" };
        }

        private void accordion_DetailsItemsRequired(object sender, AccorionItemSelectedEventArgs e)
        {
            // A copy each time, so that asking again for the same category still changes the source.
            accordion.DetailsItemsSource = (object[])_stories[(string)e.DataItem].Clone();
        }

        private void accordion_DetailsItemSelected(object sender, AccorionItemSelectedEventArgs e)
        {
            status.Text = "Story: " + e.DataItem;
        }

        private void contentList_Loaded(object sender, RoutedEventArgs e)
        {
            List<object> items = new List<object>();
            foreach (object[] stories in _stories.Values)
            {
                items.AddRange(stories);
            }
            contentList.ItemsSource = items;
        }

        private void contentList_SelectionChanged(object sender, EventArgs e)
        {
            status.Text = "Selected item " + contentList.SelectedIndex;
        }

        private void contentList_SelectionClicked(object sender, EventArgs e)
        {
            status.Text = "Opened item " + contentList.SelectedIndex;
        }
    }
}
