using Windows.UI.Xaml.Controls;

namespace CyleVel
{
    /// <summary>
    /// What the XAML compiler would make of CustomMediaElement.xaml.
    /// </summary>
    public sealed partial class CustomMediaElement2
    {
        private Grid mainGrid;
        private MediaElement customME;
        private CustomMediaTransportControls2 customTC;

        public void InitializeComponent()
        {
            mainGrid = new Grid { Name = "mainGrid" };
            mainGrid.DragOver += DropPlay_DragOver;
            mainGrid.Drop += DropPlay_Drop;
            customME = new MediaElement { Name = "customME" };
            customME.MediaFailed += MediaFailed_Event;
            customME.MediaEnded += MediaEnded_Event;
            customME.PartialMediaFailureDetected += PartialMediaFailureDetected_Event;
            customTC = new CustomMediaTransportControls2 { Name = "customTC" };
            customME.TransportControls = customTC;
            mainGrid.Children.Add(customME);
            Content = mainGrid;

            // The two {Binding} read this control (mainGrid.DataContext is this), one way.
            RegisterPropertyChangedCallback(IsDropPlayProperty, (sender, dp) => mainGrid.AllowDrop = IsDropPlay);
            RegisterPropertyChangedCallback(AreTransportControlsEnabledProperty, (sender, dp) => customME.AreTransportControlsEnabled = AreTransportControlsEnabled);
        }
    }
}
