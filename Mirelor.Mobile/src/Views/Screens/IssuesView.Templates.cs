/*
 * Builds the issues page body in code rather than XAML: a two-row grid with a filter bar of four
 * tappable labels on top and, sharing the lower row, a pull-to-refresh issue list and a "no
 * issues" message. Plain-path bindings resolve against the inherited binding context, while paths
 * prefixed "BindingContext." read the binding context of issuesviewmodel. Each filter label uses
 * its translated text as display text, trigger value and command parameter. Colours, fonts and
 * styles come from GetResource, which tries page resources before application resources.
 */
using System;
using Mirelor.Mobile.Translations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Mirelor.Mobile.Views.Screens
{
	public partial class IssuesView : ContentPage
	{
		/// <summary>
		/// The issue row, kept in the page's XAML resources as the "Loaded" template.
		/// </summary>
		private object LoadIssueItemTemplate ()
		{
			// CreateContent builds a new view on each call, so passing this method as the
			// DataTemplate factory gives every list cell its own row instance.
			return ((DataTemplate)Resources["Loaded"]).CreateContent ();
		}

		/// <summary>
		/// Returns the root grid with named children; nothing is attached to the page here.
		/// </summary>
		private object LoadIssuesPageTemplate ()
		{
			var pageGrid = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 8,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Star }
				}
			};

			var filterFrame = new Frame
			{
				Margin = new Thickness (5, 0),
				Padding = new Thickness (0),
				CornerRadius = 10,
				HasShadow = false,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsClippedToBounds = true
			};
			Grid.SetRow (filterFrame, 0);
			filterFrame.SetValue (VisualElement.BackgroundColorProperty, GetResource ("GrayBGColor"));
			// The filter bar is shown only while IsClosed on the inherited binding context is
			// true.
			filterFrame.SetBinding (VisualElement.IsVisibleProperty, "IsClosed");

			var filterGrid = new Grid
			{
				Padding = new Thickness (0),
				HeightRequest = 80,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star }
				}
			};
			filterGrid.SetValue (VisualElement.BackgroundColorProperty, GetResource ("GrayBGColor"));
			// All four columns are star-sized, so each label takes a quarter of the width; the
			// order of these calls fixes left-to-right order, columns 0 to 3.
			filterGrid.Children.Add (CreateFilterLabel ("days3Txt", 0));
			filterGrid.Children.Add (CreateFilterLabel ("days2Txt", 1));
			filterGrid.Children.Add (CreateFilterLabel ("days1Txt", 2));
			filterGrid.Children.Add (CreateFilterLabel ("AllTxt", 3));
			filterFrame.Content = filterGrid;
			pageGrid.Children.Add (filterFrame);

			// With RecycleElement, cells are reused as the list scrolls, so a row view must follow
			// changes to its binding context rather than keep per-item state.
			var issuesList = new ListView (ListViewCachingStrategy.RecycleElement)
			{
				StyleId = "issuesList",
				Margin = new Thickness (0, 0, 0, 20),
				BackgroundColor = Color.Transparent,
				HasUnevenRows = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsPullToRefreshEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ItemTemplate = new DataTemplate (LoadIssueItemTemplate)
			};
			Grid.SetRow (issuesList, 1);
			// The "BindingContext." prefix with issuesviewmodel as source reads that object's
			// binding context, not the list's own inherited context used by the plain bindings
			// below.
			issuesList.SetBinding (ListView.IsRefreshingProperty, new Binding ("BindingContext.AreAlertsRefreshing", source: issuesviewmodel));
			issuesList.SetBinding (VisualElement.IsVisibleProperty, "IsDataAvailable");
			issuesList.SetBinding (ListView.ItemsSourceProperty, "Obscollection");
			issuesList.SetBinding (ListView.RefreshCommandProperty, new Binding ("BindingContext.RefreshAlertsCommand", source: issuesviewmodel));
			// TwoWay so a tapped row writes back to SelectedAlertItem, not just reflects it.
			issuesList.SetBinding (ListView.SelectedItemProperty, new Binding ("BindingContext.SelectedAlertItem", BindingMode.TwoWay, source: issuesviewmodel));
			pageGrid.Children.Add (issuesList);

			var textStack = new StackLayout
			{
				StyleId = "TextStack",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Shares row 1 with the list; IsDataAvailable and IsNoDataAvailable decide which is
			// visible, and both overlap if both are true.
			Grid.SetRow (textStack, 1);
			textStack.SetBinding (VisualElement.IsVisibleProperty, "IsNoDataAvailable");

			var noIssuesLabel = new Label
			{
				Margin = new Thickness (20, 0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			noIssuesLabel.SetValue (VisualElement.StyleProperty, GetResource ("EditLableStyle"));
			noIssuesLabel.Text = Translate ("NoissuesLbl", GetResource ("textConverter") as IValueConverter);
			textStack.Children.Add (noIssuesLabel);
			pageGrid.Children.Add (textStack);

			// Gives the detached grid its own name scope so FindByName on it finds the list and
			// the text stack by the same names as their StyleIds.
			INameScope nameScope = new NameScope ();
			NameScope.SetNameScope (pageGrid, nameScope);
			nameScope.RegisterName ("issuesList", issuesList);
			nameScope.RegisterName ("TextStack", textStack);

			return pageGrid;
		}

		private Label CreateFilterLabel (string textKey, int column)
		{
			// Translated once so display text, trigger value and tap parameter are the same
			// string.
			var filterText = Translate (textKey);

			var label = new Label
			{
				Padding = new Thickness (10),
				FontAttributes = FontAttributes.Bold,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Fill,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = filterText,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn (label, column);
			label.SetValue (VisualElement.BackgroundColorProperty, GetResource ("GrayBGColor"));
			label.SetValue (Label.FontFamilyProperty, GetResource ("ArialFont"));

			// When FilterType equals this label's translated text the background turns orange,
			// otherwise it reverts to the gray set above; if the command stores its parameter in
			// FilterType, the tapped label becomes the highlighted one.
			var selectedTrigger = new DataTrigger (typeof (Label))
			{
				Binding = new Binding ("BindingContext.FilterType", source: issuesviewmodel),
				Value = filterText,
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = GetResource ("OrangeColor") }
				}
			};
			label.Triggers.Add (selectedTrigger);

			var tapGesture = new TapGestureRecognizer { CommandParameter = filterText };
			tapGesture.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.FilterClickCommand", source: issuesviewmodel));
			label.GestureRecognizers.Add (tapGesture);

			return label;
		}

		private object GetResource (string key)
		{
			// Page-level entries win over application-level ones; if the key is in neither, the
			// application indexer throws.
			if (Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources[key];
		}

		private static string Translate (string key, IValueConverter converter = null)
		{
			IMarkupExtension translation = new TranslateExtension { Text = key, Converter = converter };
			// No service provider is supplied; the cast throws if the extension returns something
			// other than a string.
			return (string)translation.ProvideValue (null);
		}
	}
}
