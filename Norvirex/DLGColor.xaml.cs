/*
 * Lets the user pick a model color or a window background color from swatch buttons and applies it
 * at once. Each swatch click reads the button's panel brush, writes the RGB bytes into the shared
 * Config's global settings and passes the Color to the owning MainWindow. SetConfig and _Show must
 * run before any click, since the handlers dereference both the stored config and Owner. Closing
 * only hides the window, so the same instance keeps its chosen colors for the next _Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CubeInterface;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for DLGColor.xaml
    /// </summary>
    public partial class DLGColor : Window
    {
        /// <summary>
        /// Shared settings object from SetConfig; it is null until then, and the click handlers
        /// write through it without a check.
        /// </summary>
        private Config m_Config;

        private Color m_BkgrndColor;
        public Color ModelColor
        {
            get { return m_ModelColor; }
        }
        private Color m_ModelColor;
        public Color BkgrndColor
        {
            get { return m_BkgrndColor; }
        }

        public bool SelectBackgrnd
        {
            get { return (Boolean)rdBtnSelectBackgrnd.IsChecked; }
        }

        public bool SelectModel
        {
            get { return (Boolean)rdBtnSelectModel.IsChecked; }
        }

        public void SetConfig(Config config)
        {
            m_Config = config;
        }

        /// <summary>
        /// Both defaults are fully opaque; the constructor and the reset handler apply them.
        /// </summary>
        Color m_DefaultBkgrndColor = Color.FromArgb(0xff, 201, 211, 226);
        Color m_DefaultModelColor  = Color.FromArgb(0xff, 0,   204, 255);

        public DLGColor()
        {
            this.InitializeComponent();

            m_BkgrndColor = m_DefaultBkgrndColor;
            m_ModelColor  = m_DefaultModelColor;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        public void _Show(MainWindow Win)
        {
            Owner = Win;

            // The vertical anchor is the owner's top plus the full heights of grid rows 0 to 2 and
            // half of row 3; a fixed offset is added below.
            double TOP = Win.Top + Win.MainGrid.RowDefinitions[0].ActualHeight + Win.MainGrid.RowDefinitions[1].ActualHeight + Win.MainGrid.RowDefinitions[2].ActualHeight + Win.MainGrid.RowDefinitions[3].ActualHeight * 0.5;
            double LEFT = Win.Left + Win.MainGrid.ColumnDefinitions[0].ActualWidth;

            Left = LEFT + Win.MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + Win.btnColors.ActualWidth * 0.5 + -230;
            Top = TOP + -305;

            this.Show();
         }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            // Each swatch must be a Button whose Content is a StackPanel painted with a
            // SolidColorBrush; that panel's color is the chosen color.
            Color color = ((SolidColorBrush)((StackPanel)((Button)sender).Content).Background).Color;

            // Model takes priority; if neither radio button is checked, the click changes nothing.
            // Only R, G and B reach the config, so alpha is dropped.
            if (SelectModel)
            {
                m_Config.global.m_ModelColor.red   = color.R;
                m_Config.global.m_ModelColor.green = color.G;
                m_Config.global.m_ModelColor.blue  = color.B;

                m_ModelColor = color;

                ((MainWindow)Owner).SetModelColor(m_ModelColor);
            }
            else
            if (SelectBackgrnd)
            {
                m_Config.global.m_BkgrndColor.red   = color.R;
                m_Config.global.m_BkgrndColor.green = color.G;
                m_Config.global.m_BkgrndColor.blue  = color.B;

                m_BkgrndColor = color;

                ((MainWindow)Owner).SetWinBackgrndColor(m_BkgrndColor);
            }
         }

        /// <summary>
        /// Restores both colors, whichever radio button is selected.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            m_BkgrndColor = m_DefaultBkgrndColor;
            ((MainWindow)Owner).SetWinBackgrndColor(m_BkgrndColor);

            m_ModelColor = m_DefaultModelColor;
            ((MainWindow)Owner).SetModelColor(m_ModelColor);

            m_Config.global.m_ModelColor.red   = m_ModelColor.R;
            m_Config.global.m_ModelColor.green = m_ModelColor.G;
            m_Config.global.m_ModelColor.blue  = m_ModelColor.B;

            m_Config.global.m_BkgrndColor.red   = m_BkgrndColor.R;
            m_Config.global.m_BkgrndColor.green = m_BkgrndColor.G;
            m_Config.global.m_BkgrndColor.blue  = m_BkgrndColor.B;
        }
    }
}
