/*
 * Shows details of one cube file in a window owned by the main window. Each write-only property
 * formats one value into a label. The geometry setters pick two decimals for millimetres or three
 * otherwise by reading back the units label that Units_ writes, so Units_ has to be set before the
 * min, max, extent and center values. ClearInfoDisplay blanks every label, including that units
 * label. After a clear, geometry values use three decimals until Units_ is set again. The close
 * button and a user close only hide the window; the class's own Close is what really ends it.
 */
using System;
using System.Windows.Controls;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for DLGCubeFileInfo.xaml
    /// </summary>
    public partial class DLGCubeFileInfo
    {
        private const double m_DLGBubblePointerOffsetX =    -5;  // Adjust this constsnt to move the bubble pointer in X direction.
        private const double m_DLGBubblePointerOffsetY =  -413;  // Adjust this constsnt to move the bubble pointer in Y direction.

        /// <summary>
        /// Set only by Close. While it is false, Window_Closing cancels every close request and
        /// hides the window instead, so one instance can be hidden and shown again.
        /// </summary>
        private bool m_Close = false;

        public string CubeFileName
        {
            set { lblCubeFileName.Content = value; }
        }

        public string BuildTimeEstimation
        {
            set 
            {
                lblBuildTimeEst.Content = value;
            }
        }

        public float MaterialConsumptionEst
        {
            set
            {
                // Always two decimals with an " mm" unit label, whatever Units_ is: 12.345f is
                // shown as 12.35. The constructor hides both of these labels, so the value stays
                // invisible unless they are made visible again.
                lblMaterialConsumptionEst.Content = value.ToString("F2");
                lblMaterialConsmtnEstUnits.Content = " mm";
            }
        }

        #region Geometry Info

        public Units Units_
        {
            set
            {
                // Any value other than MM is shown as Inch. The text written to lblUnits here is
                // what every geometry setter below compares against to choose its decimal places.
                if (value == Units.MM)
                {
                    lblUnits.Content = "mm";
                    lblXUnits.Content = "mm";
                    lblYUnits.Content = "mm";
                    lblZUnits.Content = "mm";
                }
                else
                {
                    lblUnits.Content = "Inch";
                    lblXUnits.Content = "Inch";
                    lblYUnits.Content = "Inch";
                    lblZUnits.Content = "Inch";
                }
            }
        }

        public float MinExtentX
        {
            set
            {
                // Compares the label text, not a stored Units value. After Units_ = MM, 1.5f shows
                // as 1.50. With Inch, or with an empty label after ClearInfoDisplay, it shows as
                // 1.500.
                if ((String)lblUnits.Content == "mm")
                {
                    lblMinX.Content = value.ToString("F2");
                }
                else
                {
                    lblMinX.Content = value.ToString("F3");
                }
            }
        }
        public float MinExtentY
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblMinY.Content = value.ToString("F2");
                }
                else
                {
                    lblMinY.Content = value.ToString("F3");
                }

            } 
        }
        public float MinExtentZ
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblMinZ.Content = value.ToString("F2");
                }
                else
                {
                    lblMinZ.Content = value.ToString("F3");
                }

            }
        }

        public float MaxExtentX
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblMaxX.Content = value.ToString("F2");
                }
                else
                {
                    lblMaxX.Content = value.ToString("F3");
                }

            }
        }
        public float MaxExtentY
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblMaxY.Content = value.ToString("F2");
                }
                else
                {
                    lblMaxY.Content = value.ToString("F3");
                }
            }
        }
        public float MaxExtentZ
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblMaxZ.Content = value.ToString("F2");
                }
                else
                {
                    lblMaxZ.Content = value.ToString("F3");
                }

            }
        }

        public float ExtentX
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblExtentX.Content = value.ToString("F2");
                }
                else
                {
                    lblExtentX.Content = value.ToString("F3");
                }
            }
        }
        public float ExtentY
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblExtentY.Content = value.ToString("F2");
                }
                else
                {
                    lblExtentY.Content = value.ToString("F3");
                }

            }
        }
        public float ExtentZ
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblExtentZ.Content = value.ToString("F2");
                }
                else
                {
                    lblExtentZ.Content = value.ToString("F3");
                }
            }
        }

        public float CenterX
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblCentX.Content = value.ToString("F2");
                }
                else
                {
                    lblCentX.Content = value.ToString("F3");
                }

            }
        }
        public float CenterY
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblCentY.Content = value.ToString("F2");
                }
                else
                {
                    lblCentY.Content = value.ToString("F3");
                }
            }
        }
        public float CenterZ
        {
            set
            {
                if ((String)lblUnits.Content == "mm")
                {
                    lblCentZ.Content = value.ToString("F2");
                }
                else
                {
                    lblCentZ.Content = value.ToString("F3");
                }
            }
        }

        #endregion Geometry Info

        /// <summary>
        /// Millimetres are set last, so the geometry setters start with two-decimal formatting even
        /// before a caller chooses units.
        /// </summary>
        public DLGCubeFileInfo()
        {
            InitializeComponent();

            lblMaterialConsumptionEst.Visibility = System.Windows.Visibility.Hidden;
            lblMaterialConsmtnEstUnits.Visibility = System.Windows.Visibility.Hidden;
            label5.Visibility = System.Windows.Visibility.Hidden;

            Units_ = Units.MM;
        }

        /// <summary>
        /// Leaves lblUnits empty, so any geometry value written before the next Units_ call is
        /// formatted with three decimals.
        /// </summary>
        public void ClearInfoDisplay()
        {
            lblCubeFileName.Content = "";
            lblBuildTimeEst.Content = "";

            lblMaterialConsumptionEst.Content = "";
            lblMaterialConsmtnEstUnits.Content = "";
            lblUnits.Content = "";

            lblMinX.Content = "";
            lblMinY.Content = "";
            lblMinZ.Content = "";

            lblMaxX.Content = "";
            lblMaxY.Content = "";
            lblMaxZ.Content = "";

            lblExtentX.Content = "";
            lblExtentY.Content = "";
            lblExtentZ.Content = "";

            lblCentX.Content = "";
            lblCentY.Content = "";
            lblCentZ.Content = "";

            lblXUnits.Content = "";
            lblYUnits.Content = "";
            lblZUnits.Content = "";
        }

        /// <summary>
        /// Declared on this class, so it runs only when called through a DLGCubeFileInfo reference.
        /// A call through a plain Window reference reaches the base Close, whose closing
        /// Window_Closing then cancels into a hide.
        /// </summary>
        public void Close()
        {
            m_Close = true;
            // m_Close must be set first, because base.Close raises the Closing event, whose
            // handler checks this flag.
            base.Close();
        }

        /// <summary>
        /// Turns a close by the user into a hide, so the labels keep their contents for the next
        /// _Show.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Close != true)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        /// <summary>
        /// Owner is set before positioning and Show, so the dialog stays in front of the main
        /// window.
        /// </summary>
        public void _Show(MainWindow Win)
        {
            Owner = Win;

            UpdateDLGPosition(Win);

            Show();
        }

        /// <summary>
        /// ActualHeight and ActualWidth are 0 until the main window has been laid out, so this
        /// gives a useful position only after that window is shown.
        /// </summary>
        public void UpdateDLGPosition(MainWindow Win)
        {
            double X;
            // Example: with Top 100 and row heights 50, 40, 30 and 200, Y is 100 + 50 + 40 + 30 +
            // 100 = 320, and Top below becomes 320 - 413 = -93.
            double Y = Win.Top +
                Win.MainGrid.RowDefinitions[0].ActualHeight +
                Win.MainGrid.RowDefinitions[1].ActualHeight +
                Win.MainGrid.RowDefinitions[2].ActualHeight +
                Win.MainGrid.RowDefinitions[3].ActualHeight*0.5;

            X = Win.Left +
                Win.MainGrid.ColumnDefinitions[0].ActualWidth;

            // Example: with window Left 0, column widths 60 and 400, and a 30-wide button, Left is
            // 60 + 200 + 60 - 5 = 315.
            Left = X + Win.MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + Win.btnModelInfo.ActualWidth * 2 + m_DLGBubblePointerOffsetX;
            Top = Y + m_DLGBubblePointerOffsetY;
        }

        /// <summary>
        /// Lets the user drag the window from any point that raises this mouse event.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Hides rather than closes, so the same instance can be shown again with _Show.
        /// </summary>
        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
        }
    }
}
