using System.Windows;
using System.Windows.Input;

namespace SytaTia.Controls
{
    public partial class WindowBar
    {
        public WindowBar()
        {
            InitializeComponent();
        }

        private void WindowBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window.GetWindow(this)?.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }

        private void Language_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow window && window.LanguageOptions != null)
                window.LanguageOptions.Visibility = window.LanguageOptions.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
