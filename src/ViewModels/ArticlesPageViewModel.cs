using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using ZenroTix.Helpers;
using ZenroTix.Models;
using ZenroTix.Services;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenroTix.ViewModels
{
    /// <summary>
    /// Tab page view model showing paged articles with a favourites list above them. Becoming
    /// active rebuilds both collections.
    /// </summary>
    public class ArticlesPageViewModel : BaseViewModel, IActiveAware
    {
        //SERVICES
        readonly IArticlesService _articlesService;
        readonly IFirebaseService _firebaseService;

        #region EVENTS
        /// <summary>
        /// Notify pages that the ActivePage has changed
        /// </summary>
        public event EventHandler IsActiveChanged;
        #endregion

        #region COMMANDS

        public DelegateCommand<string> SwitchViewCommand => new(ExecuteSwitchViewCommand);

        public DelegateCommand<Article> ReadArticleCommand => new(ExecuteReadArticleCommand);

        /// <summary>
        /// Favourite and unfavourite commands are disabled while CanNavigate is false.
        /// </summary>
        public DelegateCommand<string> FavoriteArticleCommand => new DelegateCommand<string>(ExecuteFavoriteArticleCommand).ObservesCanExecute(() => CanNavigate);

        public DelegateCommand<string> RemoveFavoriteArticleCommand => new DelegateCommand<string>(ExecuteRemoveFavoriteArticleCommand).ObservesCanExecute(() => CanNavigate);

        #endregion

        #region VARIABLES
        /// <summary>
        /// The list of articles that is contained in the InfiniteScrollCollection
        /// </summary>
        InfiniteScrollCollection<Article> _articleList = new();

        /// <summary>
        /// List of favorite articles displayed above the list of articles
        /// </summary>
        ObservableRangeCollection<Article> _favoriteArticleList = new();

        /// <summary>
        /// Active state of this child page. This property will be set when this page is being navigated to or away
        /// </summary>
        bool _isActive;

        int _selectedViewIndex;
        #endregion

        #region PROPERTIES
     
        public InfiniteScrollCollection<Article> ArticleList
        {
            get => _articleList;
            set => SetProperty(ref _articleList, value);
        }

        public ObservableRangeCollection<Article> FavoriteArticleList
        {
            get => _favoriteArticleList;
            set => SetProperty(ref _favoriteArticleList, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value, RaiseIsActiveChanged, nameof(IsActive));
        }

        public int SelectedViewIndex
        {
            get => _selectedViewIndex;
            set => SetProperty(ref _selectedViewIndex, value);
        }
        #endregion

        /// <summary>
        /// Determines when the app should stop pulling objects from firebase
        /// </summary>
        bool HasMoreArticles = true;

        //CONSTRUCTOR
        public ArticlesPageViewModel(
            INavigationService navigationService,
            IFirebaseService firebaseService,
            IArticlesService articlesService
            ) : base(navigationService)
        {
            //SERVICES
            _firebaseService = firebaseService;
            _articlesService = articlesService;

            // Event subscriptions
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // Index 0 is the view shown by default; it is reset to 0 on every activation.
            SelectedViewIndex = 0;
        }

        /// <summary>
        /// Executes the SwitchViewCommand which will navigate to the view clicked on the menu bar
        /// </summary>
        /// <param name="selectedViewIndex"></param>
        void ExecuteSwitchViewCommand(object selectedViewIndex)
        {
            //Set the navigation flag to false so that no other pages can be navigated to
            CanNavigate = false;

            // The command parameter must be a number in string form. Anything else makes int.Parse
            // throw, and CanNavigate then stays false.
            SelectedViewIndex = int.Parse(selectedViewIndex.ToString());

            //Reset the CanNavigate flag
            CanNavigate = true;
        }

        async void ExecuteReadArticleCommand(Article article)
        {
            try
            {
                //Set the navigation flag to false so that no other pages can be navigated to
                CanNavigate = false;

                //Create the Uri to the article we would like to view
                Uri uri = new(article.Source);

                //Create the options for the the browser page
                var browserOptions = new BrowserLaunchOptions
                {
                    //Launch the article as a customtab
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    PreferredToolbarColor = System.Drawing.Color.FromArgb(Color.FromHex("#303134").ToInt()),
                };

                //Open the article
                await Browser.OpenAsync(uri, browserOptions);

                //Reset the CanNavigate flag
                CanNavigate = true;
            }
            catch (Exception e)
            {
                // If opening fails, CanNavigate is reset here too, so commands that observe it
                // are enabled again.
                LogError(e);
                CanNavigate = true;
            }
        }

        async void ExecuteFavoriteArticleCommand(string articleId)
        {
            try
            {
                //Get the article that's being favorited
                var articleToFavorite = ArticleList.FirstOrDefault(x => x.ID == articleId);

                //Show the favorited article loading indicator
                articleToFavorite.IsBusy = true;

                //Set the date favorited to now
                articleToFavorite.DateFavorited = DateTime.Now;

                //Save the favorited article to firebase
                await _articlesService.SaveFavoriteArticle(_firebaseService.UserId.Value, articleToFavorite);

                //Hide the favorited article loading indicator
                articleToFavorite.IsBusy = false;

                //Set favorticated to true
                articleToFavorite.IsFavorite = true;

                //Insert the favorited to the very front of the list
                FavoriteArticleList.Insert(0, articleToFavorite);
            }
            catch (Exception e)
            {
                // If the id is not found in ArticleList, the null dereference lands here and the
                // article is not favourited. A failed save hides the article's loading indicator.
                LogError(e);
                var article = ArticleList.FirstOrDefault(x => x.ID == articleId);
                if (article != null)
                {
                    article.IsBusy = false;
                }
            }
        }

        async void ExecuteRemoveFavoriteArticleCommand(string articleId)
        {
            try
            {
                //Get the article that's being unfavorited

                //CASE 1: The user is still on the Articles page and they're unfavoriting an article from the articlelist
                var articleToUnfavorite = ArticleList.FirstOrDefault(x => x.ID == articleId);

                //CASE 2: The user has navigated to the Favorites page and is unfavoriting an article from the favoritelist
                if (articleToUnfavorite == null)
                {
                    // An article that is only in the favourites list, for example one not yet
                    // loaded into the paged list, is found here instead.
                    articleToUnfavorite = FavoriteArticleList.FirstOrDefault(x => x.ID == articleId);
                }

                //Show the favorited article loading indicator
                articleToUnfavorite.IsBusy = true;

                //Remove the favorited article from firebase
                await _articlesService.RemoveFavoriteArticle(_firebaseService.UserId.Value, articleId);

                //Hide the favorited article loading indicator
                articleToUnfavorite.IsBusy = false;

                //Set favorited to false
                articleToUnfavorite.IsFavorite = false;

                //Remove the article from the favorited list
                var articleToRemove = FavoriteArticleList.Where(x => x.ID == articleId).FirstOrDefault();
                // Removed by ID lookup because the favourites list may hold a different object
                // instance than ArticleList.
                FavoriteArticleList.Remove(articleToRemove);
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        /// <summary>
        /// Refresh the articles
        /// </summary>
        /// <returns></returns>
        async Task Refresh()
        {
            try
            {
                await ShowLoadingPage();

                // Passing null fetches the first page; later pages pass the last article loaded as
                // the cursor.
                List<Article> articleList = await _articlesService.GetArticleList(null);
                List<Article> favoriteArticleList = await _articlesService.GetFavoriteArticleList(_firebaseService.UserId.Value);

                if (ArticleList == null)
                    ArticleList = new();

                if (FavoriteArticleList == null)
                    FavoriteArticleList = new();

                //Clear the articlelist
                ArticleList.Clear();

                foreach (Article item in articleList)
                {
                    item.ImageSource = ImageSource.FromUri(new Uri(item.ImageUrl));

                    // Favourites are matched by ID and share the same ImageSource as the matching
                    // article, so one image serves both lists.
                    int favoriteIndex = favoriteArticleList.FindIndex(x => x.ID == item.ID);
                    if (favoriteIndex > -1)
                    {
                        item.IsFavorite = true;

                        favoriteArticleList[favoriteIndex].ImageSource =
                            item.ImageSource;
                    }
                }

                // Favourites whose article is not on the first page get an image of their own.
                foreach (Article favorite in favoriteArticleList.Where(x => x.ImageSource == null))
                {
                    favorite.ImageSource = ImageSource.FromUri(new Uri(favorite.ImageUrl));
                }

                HasMoreArticles = true;

                // ArticleList is replaced with a new collection here, so the Clear above only
                // empties the old instance. Bindings move to this one when it is assigned.
                ArticleList = new()
                {
                    OnLoadMore = async () =>
                    {
                        // Once a page comes back empty, HasMoreArticles stays false until a
                        // refresh starts a new list.
                        if (HasMoreArticles)
                        {
                            // ArticleList.Last() throws on an empty list, so loading more relies
                            // on the first page having items.
                            List<Article> moreArticleList = await _articlesService.GetArticleList(ArticleList.Last());

                            if (moreArticleList.Count == 0)
                            {
                                HasMoreArticles = false;
                                return new List<Article>();
                            }
                            else
                            {
                                foreach (Article item in moreArticleList)
                                {
                                    item.ImageSource = ImageSource.FromUri(new Uri(item.ImageUrl));
                                    item.IsFavorite = FavoriteArticleList.Any(x => x.ID == item.ID);
                                }
                                return moreArticleList;
                            }
                        }

                        return new List<Article>();
                    },
                };

                // The first page is added only after OnLoadMore is set, so the scroll control sees
                // the loader before any items appear.
                ArticleList.AddRange(articleList);
                // The whole range is added with an Add notification, so items are inserted rather
                // than the list being reset.
                FavoriteArticleList.AddRange(favoriteArticleList, NotifyCollectionChangedAction.Add);

                await HideLoadingPage();
            }
            catch (Exception e)
            {
                await HideLoadingPage();

                //Log the error
                LogError(e);
            }
        }

        

        #region ISACTIVE METHODS
        /// <summary>
        /// Raise the event for IsActive being changed
        /// </summary>
        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handle what to perform when the IsActiveChanged has been changed to true i.e. the page has been selected by the user from the tab menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            //If tab is active, refresh all data associated with this page
            if (IsActive)
            {
                // We need to create a new collection
                ArticleList = new();
                // New instances are made here so ArticleList.Count is 0 and the refresh below
                // always runs on activation.
                FavoriteArticleList = new();

                // Make sure it's valid to be on this page.
                // If the user is logged out or we are not initialized,
                // go back to the SplashscreenPage to rehydrate
                if (_firebaseService.CurrentFirebaseUser.Value == null ||
                    string.IsNullOrEmpty(_firebaseService.UserId.Value))
                {
                    // Force a reinitialization of the app data
                    _firebaseService.SetIsInitialized(false);

                    // The same route as the achievements page; it starts with a slash and resets
                    // the stack.
                    await _navigationService.NavigateAsync("/SplashScreenPage", null, false, true);

                    return;
                }

                SelectedViewIndex = 0;

                //Refresh the article list only if the article list count is 0
                if (ArticleList.Count == 0)
                {
                    await Refresh();
                }
            }

        }

        /// <summary>
        /// Don't perform any actions if the IsActive was changed to false, aka page was navigated away from
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void HandleIsActiveFalse(object sender, EventArgs args)
        {
            // Intentionally does nothing when the page becomes inactive.
            if (!IsActive)
            { }
        }
        #endregion

        #region PAGE NAVIGATION AND DESTROY METHODS
        public override void OnSleep()
        { }

        public override void OnResume()
        { }

        /// <summary>
        /// Raised by the Tabs view when it is being destroyed by a login/logout event
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        { }

        /// <summary>
        /// Raised by the Tabs view when it is being created by a login/logout event
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        { }

        /// <summary>
        /// Clean up the instance when it's destroyed, release event handlers, subscribers, etc.
        /// </summary>
        public override void Destroy()
        {
            // Releases the handlers added in the constructor.
            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged -= HandleIsActiveFalse;
        }
        #endregion
    }
}
