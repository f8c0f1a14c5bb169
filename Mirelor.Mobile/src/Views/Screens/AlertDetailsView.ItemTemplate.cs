/*
 * Builds in code the row view for an alert details list: a view cell holding a grid of three rows
 * and two columns, whose children take their text, visibility, sizes and image from bindings on
 * the row's binding context. LoadDataTemplate creates each element and registers six of them by
 * name in a name scope attached to the cell. It then sets their layout and nests them into the
 * grid. Colors and the font family come from FindResource, which searches the Resources of the
 * view held in root first and then the application's resources.
 */
using System.Collections.Generic;
using Mirelor.Mobile.CustomControls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mirelor.Mobile.Views.Screens
{
    public partial class AlertDetailsView : BaseView
    {
        private sealed partial class AlertItemTemplateLoader
        {
            /// <summary>
            /// The owning view, whose Resources FindResource searches before the application's. If
            /// it is null, the type check in FindResource skips it and only application resources
            /// are searched.
            /// </summary>
            internal AlertDetailsView root;

            /// <summary>The elements whose Resources a StaticResource lookup in a row goes through.</summary>
            private IEnumerable<object> parentValues => new object[] { root };

            /// <summary>
            /// Each call builds a fresh cell and element tree, so every row gets its own elements
            /// and its own name scope. A resource key missing everywhere makes this throw before
            /// any cell is returned.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ExtendedViewCell();
                var grid = new Grid();
                var titleLabel = new Label();
                var commentTitleLabel = new Label();
                var avatarImage = new CachedImage();
                var detailsLayout = new StackLayout();
                var userLayout = new StackLayout();
                var userNameLabel = new Label();
                var dateTimeLabel = new Label();
                var descriptionLabel = new Label();
                var formattedText = new FormattedString();
                var descriptionSpan = new Span();
                var spacerSpan = new Span();
                var editSpan = new Span();
                var separator = new BoxView();

                // A new scope per call lets every row register the same six names without clashing
                // with other rows.
                INameScope scope = new NameScope();
                NameScope.SetNameScope(cell, scope);
                RegisterElement(scope, "GeneralGrid", grid);
                RegisterElement(scope, "TitleLbl", titleLabel);
                RegisterElement(scope, "ImgAvatar", avatarImage);
                RegisterElement(scope, "userName", userNameLabel);
                RegisterElement(scope, "dateTime", dateTimeLabel);
                RegisterElement(scope, "Mirelor_Label", descriptionLabel);

                cell.SetValue(ExtendedViewCell.SelectedBackgroundColorProperty, Color.Transparent);

                grid.Padding = new Thickness(5);
                grid.SetBinding(VisualElement.BackgroundColorProperty, "UserCommentBG");
                grid.ColumnSpacing = 0;
                grid.RowSpacing = 0;
                grid.VerticalOptions = LayoutOptions.Fill;
                // Row 0 holds the titles, row 1 the avatar and details, and row 2 the separator.
                // Column 0 sizes to the avatar and column 1 takes the remaining width.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Both title labels sit in row 0 across both columns, so they overlap. Only the
                // comment title has a visibility binding, through IsUserName, while this label has
                // none and is always laid out.
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumnSpan(titleLabel, 2);
                titleLabel.Font = Font.SystemFontOfSize(12);
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                titleLabel.SetBinding(Label.TextProperty, "Title");
                // FindResource returns object, so this cast throws if the resource under this key
                // is not a Color.
                titleLabel.TextColor = (Color)FindResource("GreyTextColor");
                titleLabel.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(titleLabel);

                Grid.SetRow(commentTitleLabel, 0);
                Grid.SetColumnSpan(commentTitleLabel, 2);
                commentTitleLabel.Font = Font.SystemFontOfSize(16);
                commentTitleLabel.FontAttributes = FontAttributes.Bold;
                commentTitleLabel.HorizontalOptions = LayoutOptions.Start;
                commentTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsUserName");
                commentTitleLabel.SetBinding(Label.TextProperty, "CommentTitle");
                commentTitleLabel.TextColor = (Color)FindResource("DefaultBlackColor");
                grid.Children.Add(commentTitleLabel);

                // The avatar's width and height come from ImgWidth and ImgHeight, so the
                // auto-sized column 0 follows those bound values.
                Grid.SetRow(avatarImage, 1);
                Grid.SetColumn(avatarImage, 0);
                avatarImage.Margin = new Thickness(5);
                avatarImage.Aspect = Aspect.AspectFit;
                // With FFImageLoading, the image is decoded at about the size of the view rather
                // than at full size, and the transformation below crops it to a circle.
                avatarImage.DownsampleToViewSize = true;
                avatarImage.SetBinding(VisualElement.HeightRequestProperty, "ImgHeight");
                avatarImage.HorizontalOptions = LayoutOptions.Start;
                avatarImage.SetBinding(VisualElement.IsVisibleProperty, "IsImage");
                avatarImage.SetBinding(CachedImage.SourceProperty, "ImgSource");
                avatarImage.VerticalOptions = LayoutOptions.Center;
                avatarImage.SetBinding(VisualElement.WidthRequestProperty, "ImgWidth");
                avatarImage.Transformations.Add(new CircleTransformation());
                grid.Children.Add(avatarImage);

                Grid.SetRow(detailsLayout, 1);
                Grid.SetColumn(detailsLayout, 1);
                detailsLayout.Margin = new Thickness(5, 0, 0, 0);
                // The user line inside this layout is bound to IsUserName, so the name and date
                // show only when both IsExpand and IsUserName are true.
                detailsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpand");
                detailsLayout.Orientation = StackOrientation.Vertical;
                detailsLayout.VerticalOptions = LayoutOptions.Center;

                userLayout.SetBinding(VisualElement.IsVisibleProperty, "IsUserName");
                userLayout.Orientation = StackOrientation.Horizontal;
                userLayout.VerticalOptions = LayoutOptions.Center;

                userNameLabel.FontAttributes = FontAttributes.Bold;
                userNameLabel.FontSize = 16;
                userNameLabel.HorizontalOptions = LayoutOptions.Start;
                userNameLabel.LineBreakMode = LineBreakMode.NoWrap;
                userNameLabel.SetBinding(Label.TextProperty, "Fullname");
                userNameLabel.TextColor = (Color)FindResource("DefaultBlackColor");
                userNameLabel.VerticalOptions = LayoutOptions.Center;
                userNameLabel.VerticalTextAlignment = TextAlignment.Center;
                userLayout.Children.Add(userNameLabel);

                // The OnPlatform resource converts implicitly to the string for the platform the
                // app is running on.
                dateTimeLabel.FontFamily = (OnPlatform<string>)FindResource("ArialFont");
                dateTimeLabel.FontSize = 12;
                dateTimeLabel.HorizontalOptions = LayoutOptions.Fill;
                dateTimeLabel.LineBreakMode = LineBreakMode.NoWrap;
                dateTimeLabel.SetBinding(Label.TextProperty, "CommentDateTime");
                dateTimeLabel.TextColor = (Color)FindResource("GreyTextColor");
                dateTimeLabel.VerticalOptions = LayoutOptions.End;
                dateTimeLabel.VerticalTextAlignment = TextAlignment.End;
                userLayout.Children.Add(dateTimeLabel);
                detailsLayout.Children.Add(userLayout);

                descriptionLabel.SetBinding(View.MarginProperty, "DesignMargin");
                descriptionLabel.FontFamily = (OnPlatform<string>)FindResource("ArialFont");
                descriptionLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                descriptionLabel.HorizontalTextAlignment = TextAlignment.Start;
                descriptionLabel.LineBreakMode = LineBreakMode.WordWrap;
                descriptionLabel.VerticalOptions = LayoutOptions.Center;

                // The description label's text is built from three spans that flow together and
                // wrap as one paragraph: Desc in 14-point black, an empty spacer, then EditText in
                // smaller grey. For example, Desc "Door open" and EditText "(edited)" render on
                // one line, wrapping only if they are too long.
                descriptionSpan.Font = Font.SystemFontOfSize(14);
                descriptionSpan.SetBinding(Span.TextProperty, "Desc");
                descriptionSpan.TextColor = (Color)FindResource("DefaultBlackColor");
                formattedText.Spans.Add(descriptionSpan);

                spacerSpan.Text = "";
                formattedText.Spans.Add(spacerSpan);

                editSpan.Font = Font.SystemFontOfSize(12);
                editSpan.SetBinding(Span.TextProperty, "EditText");
                editSpan.TextColor = (Color)FindResource("GreyTextColor");
                formattedText.Spans.Add(editSpan);

                // FormattedText is set after all three spans are added. The spans resolve their
                // bindings against the label's binding context, which is the row's.
                descriptionLabel.FormattedText = formattedText;
                detailsLayout.Children.Add(descriptionLabel);
                grid.Children.Add(detailsLayout);

                // The separator is one unit high, spans both columns under the details and is
                // shown only when IsLine is true.
                Grid.SetRow(separator, 2);
                Grid.SetColumnSpan(separator, 2);
                separator.Margin = new Thickness(0, 5, 0, 0);
                separator.BackgroundColor = Color.Silver;
                separator.HeightRequest = 1;
                separator.SetBinding(VisualElement.IsVisibleProperty, "IsLine");
                separator.VerticalOptions = LayoutOptions.EndAndExpand;
                grid.Children.Add(separator);

                // Setting the grid as the cell's view lets the row's binding context flow down to
                // the grid and every child, which is what all the bindings above rely on.
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Adds the element to the scope under the name and copies the name into StyleId only
            /// when StyleId is still null, so a StyleId already set is kept.
            /// </summary>
            private static void RegisterElement(INameScope scope, string name, Element element)
            {
                scope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Returns the first match in the search order: root's own Resources, then the
            /// application's. For example, if "GreyTextColor" is defined on both, the view's value
            /// wins. If neither defines the key, it throws KeyNotFoundException.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                // Application.Current can be null, for example before an application instance
                // exists, so the lookup falls through to the exception instead of failing on a
                // null reference.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
