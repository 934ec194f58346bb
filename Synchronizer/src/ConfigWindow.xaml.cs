/*
 * Hosts the configuration view model as the window's data context, so bindings target it. The save
 * button closes the window only when the model's Save succeeds, button1 closes it without saving,
 * and ShouldReload reports afterwards whether a save completed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Synchronizer {
    /// <summary>
    /// Interaction logic for ConfigWindow.xaml
    /// </summary>
    public partial class ConfigWindow : Window {
        private ConfigWindowViewModel _viewModel;

        public ConfigWindowViewModel ViewModel {
            set {
                _viewModel = value;
                this.DataContext = _viewModel;
            }
        }

        public ConfigWindow() {
            InitializeComponent();
            ViewModel = new ConfigWindowViewModel();
        }

        private void button1_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        internal bool ShouldReload() {
            return _viewModel.Reload;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.Save())
            {
                this.Close();
            }
        }
    }
}
