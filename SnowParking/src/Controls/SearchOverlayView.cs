/*
 * Builds a search overlay as one code-built grid: a dimmed full-screen backdrop, a gray title
 * header with a close button, and a white search bar with a suggestion list below it. Bindable
 * properties receive a close command, a result-selected command, the suggestion collection and a
 * title from the host, and their change callbacks pass each value to the matching CLR property.
 * Typed text is raised through SearchTextChanged for the host to query suggestions. Picking a row
 * runs the selected command, the X button runs the close command, and a null text hides the
 * overlay through the MapViewModel binding context.
 */
using System;
using System.Collections.ObjectModel;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using SnowParking.Helpers;
using SnowParking.Localization;
using SnowParking.ViewModels;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    //Control View for the Search Form
    public class SearchOverlayView : ContentViewBase
    {
        /// <summary>
        /// Each bindable property hands its new value to the matching CLR property in
        /// propertyChanged, so values set by binding reach the private fields the getters read.
        /// </summary>
        public static readonly BindableProperty CloseCommandProperty =
            BindableProperty.Create("CloseCommand", typeof(Command), typeof(SearchOverlayView), null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((SearchOverlayView)bindable).CloseCommand = (Command)newValue);


        /// <summary>
        /// The callback may use the private SearchResults setter because it runs inside the class;
        /// a value of any other type becomes null through the as cast.
        /// </summary>
        public static readonly BindableProperty SearchResultsProperty =
            BindableProperty.Create("SearchResults", typeof(ObservableCollection<SuggestResult>),
                typeof(SearchOverlayView),
                null, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((SearchOverlayView)bindable).SearchResults = newValue as ObservableCollection<SuggestResult>);

        public static readonly BindableProperty SearchResultSelectedCommandProperty =
            BindableProperty.Create("SearchResultSelectedCommand", typeof(Command), typeof(SearchOverlayView), null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((SearchOverlayView)bindable).SearchResultSelectedCommand = (Command)newValue);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SearchOverlayView), null,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((SearchOverlayView)bindable).Title = (string)newValue);


        /// <summary>
        /// Shared by the disabled header and body buttons, which serve only as rounded gray or
        /// white panels.
        /// </summary>
        public const int BackgroundCornerRadius = 5;
        public event EventHandler<string> SearchTextChanged;
        private SearchBar searchBar;
        private Label titleLabel;

        private Command closeCommand;

        private Command searchResultSelectedCommand;
        private ObservableCollection<SuggestResult> searchResults;
        private string title;

        //Constructeur SearchOverlayView
        public SearchOverlayView()
        {
            var grid = CreateGridContent();
            Content = grid;
        }

        #region Command Bindings

        public Command CloseCommand
        {
            get => closeCommand;
            set => SetProperty(ref closeCommand, value);
        }

        public Command SearchResultSelectedCommand
        {
            get => searchResultSelectedCommand;
            set => SetProperty(ref searchResultSelectedCommand, value);
        }

        #endregion

        #region Results Collection with SearchResultViewCell Layout

        public ObservableCollection<SuggestResult> SearchResults
        {
            get => searchResults;
            private set => SetProperty(ref searchResults, value);
        }

        #endregion

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        /// <summary>
        /// Must run after CreateGrid has defined rows and columns, since the spans are read from
        /// their counts. With five rows and three columns, the half-transparent black box covers
        /// the whole grid, and being added first it sits behind every later child.
        /// </summary>
        private Grid AddBackground(Grid grid)
        {
            var backgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            var background = CreateBoxView(backgroundColor);
            grid.Children.Add(background, 0, 0);
            Grid.SetRowSpan(background, grid.RowDefinitions.Count);
            Grid.SetColumnSpan(background, grid.ColumnDefinitions.Count);
            return grid;
        }

        //Definition Corps de la barre de recherche
        private Grid AddBodyContent(Grid grid)
        {
            var backgroundColor = Color.White;
            var background = CreateBoxView(backgroundColor);
            // The box fills row 2 except a 10-unit strip at its bottom, so where the button's
            // rounded top corners leave gaps this same-colored box shows through and the top edge
            // looks square against the header.
            background.Margin = new Thickness(0, 0, 0, 10);
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false
            };
            searchBar = new SearchBar
            {
                Placeholder = AppResources.MapViewSearchPlaceholderText,
                HeightRequest = 44,
                BackgroundColor = Color.White,
                Margin = new Thickness(15)
            };
            // No BindingContext is set on the search bar, so SearchCommand resolves against the
            // context inherited from this view, unlike the list and title, which bind to the view
            // itself.
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            searchBar.TextChanged += SearchBar_TextChanged;

            grid.Children.Add(background, 1, 2);
            grid.Children.Add(button, 1, 2);
            grid.Children.Add(searchBar, 1, 2);

            // The white button spans rows 2 and 3, giving one backdrop behind both the search bar
            // and the suggestion list.
            Grid.SetRowSpan(button, 2);


            //Layout de la liste de ResultatViewCell
            var templateResultCell = new DataTemplate(() => { return new SearchResultViewCell(); });

            // With this view as BindingContext, the ItemsSource path reads the SearchResults
            // property instead of the host's view model.
            var suggestionsListview = new ListView
            {
                BindingContext = this,
                RowHeight = 60
            };
            suggestionsListview.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SearchResults");
            suggestionsListview.ItemTemplate = templateResultCell;

            suggestionsListview.ItemSelected += Listview_ItemSelected;

            grid.Children.Add(suggestionsListview, 1, 3);
            return grid;
        }

        private void Listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises ItemSelected again with a null SelectedItem, which is
            // ignored. Clearing also lets the same row be picked twice in a row.
            if (e.SelectedItem == null) return;

            SearchResultSelectedCommand?.Execute(e.SelectedItem);
            ((ListView)sender).SelectedItem = null;
        }

        //Function with Event suppression of search field
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a null NewTextValue takes this branch; any other text, an empty one included,
            // is forwarded. This branch requires the BindingContext to be a MapViewModel and
            // SearchResults to be non-null.
            if (e.NewTextValue == null)
            {
                ((MapViewModel)BindingContext).HideSearchOverlayCommand.Execute(null);
                SearchResults.Clear();
            }
            else
            {
                // The sender's current Text is raised rather than e.NewTextValue, and handlers
                // receive this view as sender.
                var text = ((SearchBar)sender).Text;
                SearchTextChanged?.Invoke(this, text);
            }
        }

        //Definition Header de la barre de recherche
        private Grid AddHeaderContent(Grid grid)
        {
            var backgroundColor = Color.FromHex("ebebeb");
            var background = CreateBoxView(backgroundColor);
            // With a 10-unit top margin the box fills only the lower part of row 1, covering the
            // gaps left by the button's rounded bottom corners, so the header meets the body with
            // a straight edge while its top corners stay round.
            background.Margin = new Thickness(0, 10, 0, 0);
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
                CornerRadius = BackgroundCornerRadius,
                IsEnabled = false
            };
            grid.Children.Add(background, 1, 1);
            grid.Children.Add(button, 1, 1);

            // Panel, button, title label and close button all share column 1, row 1; children
            // added later draw above earlier ones.
            titleLabel = new Label
            {
                BindingContext = this,
                FontSize = FontHelper.DeviceFontSizeMedium,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["TextDarkGray"],
                Margin = new Thickness(15, 0, 15, 4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            grid.Children.Add(titleLabel, 1, 1);
            return grid;
        }

        private Grid AddCloseXButton(Grid grid)
        {
            // End alignment places the X at the right of row 1, above the title label because it
            // is added after it.
            var button = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "IconCloseX.png",
                BackgroundColor = Color.Transparent,
                Margin = 0
            };
            button.Clicked += Closebutton_Clicked;
            grid.Children.Add(button, 1, 1);
            return grid;
        }

        //Evenement click sur le bouton de close
        private void Closebutton_Clicked(object sender, EventArgs e)
        {
            // Does nothing when no close command is bound.
            CloseCommand?.Execute(null);
        }

        //Creation d'un BoxView qui remplit sa cellule
        private BoxView CreateBoxView(Color backgroundColor)
        {
            var boxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = backgroundColor
            };
            return boxView;
        }

        //Creation d'un grid
        private Grid CreateGrid()
        {
            //definition du grid

            var grid = new Grid();
            // Fixed 15-unit side columns inset the panels; the middle column takes the remaining
            // width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            // Rows 0 and 4 are 10-star margins, rows 1 and 2 are fixed at 60 and 74 for header and
            // search bar, and row 3 takes 80 star for the list. With 500 units left after the
            // fixed rows, rows 0 and 4 get 50 each and the list 400.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(74, GridUnitType.Absolute) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            // Zero spacing keeps the header and body panels touching with no seam.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            return grid;
        }

        //+ Appel de chaque fonction pour créer chaque parti du grid
        private Grid CreateGridContent()
        {
            // Order matters: the backdrop goes first so it sits behind everything, and the close
            // button goes last so it sits above the header label in the same cell.
            var grid = CreateGrid();
            grid = AddBackground(grid);
            grid = AddHeaderContent(grid);
            grid = AddBodyContent(grid);
            grid = AddCloseXButton(grid);
            return grid;
        }
    }
}
