/*
 * Shows the devices found by a network search in a popup list. SearchedListItem wraps one reply
 * and formats its label. SearchResultWindow owns its own MspClient and, each time SearchManager is
 * called, clears the list and sends a search. Each reply is added on the UI thread unless an item
 * with the same label is already listed. Picking an item is passed to the ItemSelected command
 * that the owner sets.
 */
using Garlatix.BRARETECManagerPlus.Communication;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Garlatix.BRARETECManagerPlus
{
    public class SearchedListItem : ViewModel
    {
        MspSearchData _data;

        /// <summary>
        /// The label is "Name (IP)", or just the IP when the name is empty.
        /// </summary>
        public string Address
        {
            get
            {
                if (string.IsNullOrEmpty(_data.Name))
                {
                    return string.Format("{0}", _data.IPAddress);
                }
                return string.Format("{0} ({1})", _data.Name, _data.IPAddress);
            }
        }

        public MspSearchData SearchData { get { return _data; } }

        public SearchedListItem(MspSearchData data)
        {
            _data = data;
        }
    }

    /// <summary>
    /// SearchResultWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchResultWindow : OverlayWindow
    {
        private MspClient _controller;

        private ObservableCollection<SearchedListItem> _collection;

        public ObservableCollection<SearchedListItem> ItemsSource { get { return _collection; } }
        public ICommand ItemSelected { get; set; }

        public SearchResultWindow()
        {
            InitializeComponent();

            // Bindings in the window resolve against this object.
            DataContext = this;
            _controller = new MspClient();
            _controller.OnSearchReceived += OnSearchReceived;
            // The search client goes with the window.
            Closed += (s, e) =>
            {
                _controller.OnSearchReceived -= OnSearchReceived;
                _controller.Dispose();
            };

            _collection = new ObservableCollection<SearchedListItem>();
        }

        /// <summary>
        /// Replies may arrive off the UI thread, so the collection is changed through the
        /// dispatcher; duplicates are judged by the formatted label.
        /// </summary>
        private void OnSearchReceived(MspSearchData data)
        {
            var item = new SearchedListItem(data);
            Dispatcher.Invoke(() =>
            {
                if (!_collection.Any(d => d.Address == item.Address))
                {
                    _collection.Add(item);
                    System.Console.WriteLine(string.Format("Add {0}", item.Address));
                }
            });
        }

        /// <summary>
        /// Each call starts from an empty list, and it passes null rather than an address list to
        /// the search.
        /// </summary>
        public void SearchManager()
        {
            _collection.Clear();
            _controller.RequestSearch(null);
        }
    }
}
