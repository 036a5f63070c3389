/*
 * Shows a progress window for background work: callers set a task caption and bar value, and the
 * abort button asks the owning window to stop its background thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for DLGProgress.xaml
    /// </summary>
    public partial class DLGProgress : Window
    {
        /// <summary>
        /// These setters write straight into WPF controls, so background threads must marshal the
        /// calls onto the dialog's dispatcher.
        /// </summary>
        public string Task
        {
            set
            {
                lblTask.Text = value;
            }
        }
        public double Progress
        {
            set
            {
                prgrsBar.Value = value;
            }
        }
        public DLGProgress()
        {
            InitializeComponent();
        }
        public DLGProgress(bool HideAbort)
        {
            InitializeComponent();
            btnAbort.Visibility = Visibility.Hidden;
        }
        private void btnHide_Click(object sender, RoutedEventArgs e) 
        {
            Close();
        }

        /// <summary>
        /// Owner must be set to a MainWindow before this click, or the cast throws.
        /// </summary>
        private void btnAbort_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Owner).AbortBackgroundThread();
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which this handler ensures.
            DragMove();
        }
    }
}
