/*
 * Dialog that lists discovered devices, lets the user pick one to connect to, and hands connection
 * and firmware loading to the owning MainWindow. _Show must run first: it sets Owner, places the
 * window against the owner's grid, fills the list through DoDiscover and shows it. Each list entry
 * is the address text, a space, the friendly name and a newline, and ConnectButton_Click relies on
 * the address being the first space-separated token.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using CubeInterface;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for DLGDiscoverCube.xaml
    /// </summary>
    public partial class DLGDiscoverCube : Window
    {
        private Config m_Config;
        CubeDiscovery cubeDiscovery;

        public DLGDiscoverCube()
        {
            InitializeComponent();
            cubeDiscovery = new CubeDiscovery();     
        }

        /// <summary>
        /// Rebuilds the list from whatever DiscoveredCubes holds at call time; the discovery object
        /// is created once per window, in the constructor.
        /// </summary>
        public void DoDiscover()
        {
            DiscoverListBox.Items.Clear();

            foreach (DiscoveredCube cube in cubeDiscovery.DiscoveredCubes)
            {
                DiscoverListBox.Items.Add(cube.IPAddress.ToString() + " " + cube.FriendlyName + "\n");
            }                    
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides instead of closing, so _Show can display the same window again.
            this.Hide();
        }

        public void _Show(MainWindow Win, Config Config_)
        {
            this.Owner = Win;
            m_Config = Config_;

            {
                double Y;
                double X;

                // With Top 100, row heights 40, 30 and 20 and a fourth row 600 high, Y is 100 + 90
                // + 300 = 490, and the window's Top becomes 490 - 370 = 120.
                Y = Win.Top +
                    (Win.MainGrid.RowDefinitions[0].ActualHeight) +
                    (Win.MainGrid.RowDefinitions[1].ActualHeight) +
                    (Win.MainGrid.RowDefinitions[2].ActualHeight) +
                    (Win.MainGrid.RowDefinitions[3].ActualHeight) * 0.5;

                X = Win.Left +
                    (Win.MainGrid.ColumnDefinitions[0].ActualWidth);

                // With Left 50, a first column 200 wide, a second column 800 wide and a 30-wide
                // button, X is 250 and Left becomes 250 + 400 + 150 - 185 = 615.
                this.Left = X + (Win.MainGrid.ColumnDefinitions[1].ActualWidth) * 0.5 +
                    (Win.btnNorvirex.ActualWidth) * 5 + -185;

                this.Top = Y + -370;
            }

            DoDiscover();
            this.Show();
        }


        private void DiscoverButton_Click(object sender, RoutedEventArgs e)
        {
            {
                DoDiscover();
            }
        }


        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            String selectedIP = "";

            if (DiscoverListBox.SelectedIndex >= 0)
            {
                selectedIP = DiscoverListBox.SelectedItem.ToString();
                if (selectedIP != "")
                {
                    // The address stays the first token even if the friendly name is empty or
                    // contains spaces; the trailing newline ends up in a later token, and the
                    // Owner cast assumes _Show has already run.
                    String[] ToProcess = selectedIP.Split(' ');
                    ((MainWindow)this.Owner).ConnectCube(ToProcess[0]);
                }
            }
        }

        private void btnConfigCubeWIFI_Click(object sender, RoutedEventArgs e)
        {           
        }

        /// <summary>
        /// Owner is set only in _Show, so this cast assumes the dialog was opened through it.
        /// </summary>
        private void btnLoadCubeFirmware_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)this.Owner).LoadNewCubeFirmware();
        }
    }
}
