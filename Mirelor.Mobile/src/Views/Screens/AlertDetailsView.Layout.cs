/*
 * Builds the alert details screen in code rather than XAML. A root grid holds the header, summary,
 * assign button and entry list in a star row, with the comment box in an auto row beneath. Each
 * control binds by property name to the auto-wired view model.
 */
using Mirelor.Mobile.Converters;
using Mirelor.Mobile.CustomControls;
using Mirelor.Mobile.Effects;
using Mirelor.Mobile.Translations;
using Mirelor.Mobile.ViewModels.Base;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class AlertDetailsView : BaseView
    {
        private ImageButton CrossImageOrange;
        private ActivityIndicator AlertBGloader;
        private Image TickImg, GroupRedImg, DropDownIconImg;
        private Label IssueNumber, OccuredDate, NotAssignedLbl;
        private CachedImage userIconImg;
        private Frame AssignFrame;
        private ListView AlertDetailsList;
        private ExpandableEditor CommentText;

        public AlertDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fetches an app-wide resource by key and casts it to T, so a mismatched type throws at
        /// the cast.
        /// </summary>
        private static T AppResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// The tick image uses the inverted loader flag, so it shows only when the top-bar loader
        /// is not running.
        /// </summary>
        private void InitializeComponent()
        {
            var invertVisibilityConverter = new InvertVisibilityConverter();

            SetValue(ViewModelLocator.AutoWireViewModelProperty, true);

            var rootGrid = new Grid
            {
                Padding = new Thickness(10, 20, 10, 0),
                BackgroundColor = AppResource<Color>("DefaultWhite")
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Resources = new ResourceDictionary { { "InvertVisibilityConverter", invertVisibilityConverter } }
            };
            Grid.SetRow(contentGrid, 0);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Top bar: back button, loader and sync mark
            var headerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetRow(headerStack, 0);
            Grid.SetColumnSpan(headerStack, 2);

            var backStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackCommand");
            backStack.GestureRecognizers.Add(backTap);

            CrossImageOrange = new ImageButton
            {
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                Source = "BackArrowIcon",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 30
            };
            CrossImageOrange.SetBinding(ImageButton.CommandProperty, "GoBackCommand");
            backStack.Children.Add(CrossImageOrange);
            headerStack.Children.Add(backStack);

            AlertBGloader = new ActivityIndicator
            {
                Margin = new Thickness(5, 5, 20, 5),
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                Color = AppResource<Color>("GrayBoxColor")
            };
            AlertBGloader.SetBinding(ActivityIndicator.IsRunningProperty, "IsTopBarLoader");
            headerStack.Children.Add(AlertBGloader);

            TickImg = new Image
            {
                Margin = new Thickness(5, 5, 20, 5),
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.End,
                Source = "synced",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 25
            };
            Grid.SetColumn(TickImg, 1);
            TickImg.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTopBarLoader", converter: invertVisibilityConverter));
            headerStack.Children.Add(TickImg);
            contentGrid.Children.Add(headerStack);

            // Alert summary
            var summaryStack = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(summaryStack, 1);
            Grid.SetColumnSpan(summaryStack, 2);
            CompressedLayout.SetIsHeadless(summaryStack, true);

            var summaryGrid = new Grid { VerticalOptions = LayoutOptions.CenterAndExpand };
            CompressedLayout.SetIsHeadless(summaryGrid, true);
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var issueStack = new StackLayout
            {
                Margin = new Thickness(5, 5, 5, 0),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(issueStack, 0);
            Grid.SetColumn(issueStack, 0);

            GroupRedImg = new Image
            {
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.Start,
                Source = "GroupRed",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 15
            };
            issueStack.Children.Add(GroupRedImg);

            IssueNumber = new Label
            {
                FontFamily = AppResource<OnPlatform<string>>("ArialFont"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = AppResource<Color>("GreyTextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            IssueNumber.SetBinding(Label.TextProperty, "InstanceName");
            issueStack.Children.Add(IssueNumber);
            summaryGrid.Children.Add(issueStack);

            OccuredDate = new Label
            {
                Margin = new Thickness(7),
                FontAttributes = FontAttributes.Bold,
                FontFamily = AppResource<OnPlatform<string>>("ArialFont"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex("#777777")
            };
            Grid.SetRow(OccuredDate, 1);
            Grid.SetColumn(OccuredDate, 0);
            OccuredDate.SetBinding(Label.TextProperty, "RuleName");
            summaryGrid.Children.Add(OccuredDate);

            userIconImg = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleHeight = 24,
                DownsampleToViewSize = true,
                DownsampleWidth = 24,
                ErrorPlaceholder = "UserIcon",
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                LoadingPlaceholder = "UserIcon",
                VerticalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 30
            };
            Grid.SetRowSpan(userIconImg, 2);
            Grid.SetColumn(userIconImg, 1);
            userIconImg.SetBinding(CachedImage.SourceProperty, "UserIconImg");
            userIconImg.Transformations.Add(new CircleTransformation());
            summaryGrid.Children.Add(userIconImg);

            summaryStack.Children.Add(summaryGrid);
            contentGrid.Children.Add(summaryStack);

            // Assignment button
            AssignFrame = new Frame
            {
                CornerRadius = 20,
                HasShadow = false,
                HeightRequest = 10,
                WidthRequest = 135
            };
            Grid.SetRow(AssignFrame, 2);
            Grid.SetColumn(AssignFrame, 0);
            AssignFrame.SetBinding(VisualElement.BackgroundColorProperty, "EnableColor");
            AssignFrame.SetBinding(VisualElement.IsEnabledProperty, "IsClosed");
            var assignTap = new TapGestureRecognizer();
            assignTap.SetBinding(TapGestureRecognizer.CommandProperty, "AssignCommand");
            AssignFrame.GestureRecognizers.Add(assignTap);

            var assignStack = new StackLayout
            {
                Margin = new Thickness(0, -10, 0, -10),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            NotAssignedLbl = new Label
            {
                FontFamily = AppResource<OnPlatform<string>>("ArialFont"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            NotAssignedLbl.SetBinding(Label.TextProperty, "AssignedStatus");
            assignStack.Children.Add(NotAssignedLbl);

            DropDownIconImg = new Image
            {
                HeightRequest = 10,
                HorizontalOptions = LayoutOptions.Fill,
                Source = "DropDownIcon",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 10
            };
            DropDownIconImg.SetBinding(VisualElement.IsVisibleProperty, "IsDownArrow");
            assignStack.Children.Add(DropDownIconImg);

            AssignFrame.Content = assignStack;
            contentGrid.Children.Add(AssignFrame);

            // Alert entries
            var listStack = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetRow(listStack, 3);
            Grid.SetColumnSpan(listStack, 2);

            AlertDetailsList = new ListView
            {
                Margin = new Thickness(0, 0, 0, 5),
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AlertDetailsList.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);
            AlertDetailsList.ItemTapped += Alert_ItemTapped;
            AlertDetailsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "AlertDetails");
            AlertDetailsList.SetBinding(ListView.SelectedItemProperty, "SelectedAlertItem");
            AlertDetailsList.ItemTemplate = new DataTemplate(new AlertItemTemplateLoader { root = this }.LoadDataTemplate);
            listStack.Children.Add(AlertDetailsList);
            contentGrid.Children.Add(listStack);

            rootGrid.Children.Add(contentGrid);

            // Comment box
            var commentFrame = new Frame
            {
                Margin = new Thickness(0, 5),
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex("#EBEBEB"),
                CornerRadius = 10,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(commentFrame, 1);

            var commentGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            commentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            commentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            commentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            CommentText = new ExpandableEditor
            {
                Margin = new Thickness(0),
                AutoSize = EditorAutoSizeOption.TextChanges,
                BackgroundColor = Color.FromHex("#EBEBEB"),
                Keyboard = Keyboard.Chat,
                Placeholder = (string)new TranslateExtension { Text = "commentPlaceholder" }.ProvideValue(null),
                PlaceholderColor = Color.Silver
            };
            Grid.SetRow(CommentText, 0);
            Grid.SetColumn(CommentText, 0);
            CommentText.SetBinding(Editor.TextProperty, "CommentText");
            CommentText.Effects.Add(new EntryEffect { IsBorderLess = true });
            commentGrid.Children.Add(CommentText);

            var sendButton = new ImageButton
            {
                Margin = new Thickness(5, 0),
                BackgroundColor = Color.FromHex("#EBEBEB"),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                Source = "GraySend",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40
            };
            Grid.SetColumn(sendButton, 1);
            sendButton.SetBinding(ImageButton.CommandProperty, "SendComment");
            commentGrid.Children.Add(sendButton);

            commentFrame.Content = commentGrid;
            rootGrid.Children.Add(commentFrame);

            Content = rootGrid;
        }
    }
}
