using System;
using Obvovia.Phone.Collections;
using Obvovia.Phone.Common;
using Obvovia.Phone.FileSystem;
using Obvovia.Phone.UI.Resources;

namespace Obvovia.Phone
{
    /// <summary>
    /// The search page's state: the query, its results across every linked account, and the
    /// message that tells the user what the results are (or why there are none).
    /// </summary>
    public class SearchViewModel : BaseViewModel
    {
        /// <summary>
        /// Shorter queries are not sent to the services.
        /// </summary>
        public const int MinimumQueryLength = 3;

        private static SearchViewModel _instance;
        private string _query = "";
        private SearchCollection _results;
        private string _message = "";

        public static SearchViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SearchViewModel();
                return _instance;
            }
        }

        public string ApplicationName
        {
            get { return ApplicationResources.ApplicationName; }
        }

        /// <summary>
        /// Setting the query starts its search; the results of an earlier query are dropped.
        /// </summary>
        public string Query
        {
            get { return _query; }
            set
            {
                _query = value ?? "";
                RaisePropertyChanged("Query");
                Search();
            }
        }

        /// <summary>
        /// The items found for the query, or null while none are shown.
        /// </summary>
        public SearchCollection Results
        {
            get { return _results; }
            private set
            {
                _results = value;
                RaisePropertyChanged("Results");
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        private void Search()
        {
            var query = _query.Trim();
            Results = null;
            if (query.Length < MinimumQueryLength)
            {
                Message = ApplicationResources.TooShortQueryMessage;
                return;
            }

            Message = "";
            var globalFileSystem = MainViewModel.Instance.GlobalManager.FileSystem as GlobalFileSystem;
            var context = Context;
            globalFileSystem.SearchAsync("", query, r =>
            {
                context.BeginInvoke(() =>
                {
                    // A later query has replaced this one; its own answer will be shown.
                    if (_query.Trim() != query)
                        return;

                    if (r.Error != null || r.Result.Count == 0)
                    {
                        Message = ApplicationResources.NoSearchResultsMessage;
                        return;
                    }

                    var found = new SequencialCollection<FileSystemSearchItem>();
                    found.Append(r.Result);
                    found.Complete();
                    Results = new SearchCollection(found);
                    Message = String.Format("{0} \"{1}\"", ApplicationResources.SearchResultsFor, query);
                });
            });
        }
    }
}
