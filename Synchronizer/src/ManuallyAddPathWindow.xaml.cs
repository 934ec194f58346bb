/*
 * A dialog that collects a folder path in textBox1 and hands it back to the caller through that
 * same text box. Confirming closes the dialog only after VerifyPath agrees, while cancelling
 * empties the text first, so the caller treats an empty box as no path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;


namespace Synchronizer {
    /// <summary>
    /// Interaction logic for ManuallyAddPathWindow.xaml
    /// </summary>
    public partial class ManuallyAddPathWindow : Window {
        public ManuallyAddPathWindow() {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e) {
            if (VerifyPath()) {
                this.Close();
            }
        }

        /// <summary>
        /// A path that exists passes. One that is missing, or whose check throws (for example on
        /// illegal characters), passes only if the user answers Yes.
        /// </summary>
        private bool VerifyPath() {
            bool success = false;
            try {
                var path = new DirectoryInfo(textBox1.Text);
                if (path.Exists) {
                    success = true;
                }
            }
            catch (Exception) {
                MessageBox.Show("Failed to verify the path");
            }
            if (!success) {
                if (MessageBoxResult.No == MessageBox.Show("The path could not be verified, do you still want to add it?", "Failed to verify the path", MessageBoxButton.YesNo)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clearing the text before closing is how the caller learns the dialog was cancelled.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e) {
            textBox1.Text = null;
            this.Close();
        }
    }
}
