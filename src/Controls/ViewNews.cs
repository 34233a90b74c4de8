/*
 * Shows ProgramData.Tweets in a transparent list without separators that fills the whole base
 * layout. TweetTemplate builds each row as a grid holding one label, with the grid's background
 * and the label's text bound to the row's item. HasUnevenRows lets each row take its own height.
 */
using AlsaRex.Helpers;
using Xamarin.Forms;

namespace AlsaRex.Controls
{

    public class ViewNews : ViewGestures
    {

        public ViewNews()
        {
            var news = new ListView
            {
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => new TweetTemplate()),
                ItemsSource = ProgramData.Tweets
            };

            Children.Add(news,
                Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height)
                );

        }
    }

    public class TweetTemplate : ViewCell
    {
        public TweetTemplate()
        {
            var grid = new Grid();

            var label = new ExtendedLabel
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(Design.DP, 0, Design.DP, 0)
            };
            // nameof yields only the last identifier, so these bindings use the paths MessageShown
            // and Color on each row's item; an item without them leaves the defaults.
            label.SetBinding(Label.TextProperty, nameof(Model.Message.MessageShown));
            grid.SetBinding(VisualElement.BackgroundColorProperty, nameof(Model.Message.Color));
            grid.Children.Add(label);

            View = grid;
        }
    }
}
