using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;

namespace CyleVel
{
    /// <summary>
    /// What the XAML compiler would make of ThumbnailPreview.xaml.
    /// </summary>
    public sealed partial class ThumbnailPreviewControl
    {
        private Storyboard thubmnailPreviewFadeIn;
        private Storyboard thubmnailPreviewFadeOut;
        private MediaElement thumbnailME;
        private TextBlock time;

        public void InitializeComponent()
        {
            Name = "thumbnailPreview";
            Width = 200;
            Height = 140;
            Visibility = Visibility.Collapsed;
            thubmnailPreviewFadeIn = new Storyboard();
            thubmnailPreviewFadeOut = new Storyboard();
            thumbnailME = new MediaElement { Name = "thumbnailME", AutoPlay = false, Stretch = Stretch.Uniform };
            time = new TextBlock { Name = "time", Margin = new Thickness(0, 2, 0, 2) };
            Grid grid = new Grid();
            grid.Children.Add(thumbnailME);
            grid.Children.Add(time);
            Content = grid;
        }
    }
}
