/*
 * Shows the properties of one model at a time from a list passed to _Show. The Previous and Next
 * buttons step m_ModelIdx through that list. The list is held by reference, not copied. A
 * one-second timer therefore compares its Count with the count seen at the last change. When they
 * differ, it clamps the index, re-marks the current model and redraws or clears the labels. Each
 * path that moves to a model first clears Selected on every entry, then sets it on the entry at
 * m_ModelIdx. A close by the user only hides the window; Close stops the timer and really closes
 * it.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Norvirex
{
	/// <summary>
	/// Interaction logic for DLGModelInfo.xaml
	/// </summary>
	public partial class DLGModelInfo
	{
        /// <summary>
        /// The caller's list, set by _Show and null until then; the tick and UpdateButtons check
        /// for null. Every entry must be a Model, since each use casts to it.
        /// </summary>
        ArrayList m_ModelList;
        int m_ModelIdx;
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Count seen at the last detected change; it starts at 0 and only the tick updates it.
        /// Only a change in Count triggers a redraw, so replacing an entry in place is not picked
        /// up.
        /// </summary>
        int m_PrevModelCnt;

        public int ModelIdx
        {
            get { return m_ModelIdx; }
        }

        public DLGModelInfo()
		{
			this.InitializeComponent();
            
            m_ModelIdx = 0;

            // Create dispatcher timer. Used to monitor changes to Model List.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // One-second poll, because ArrayList raises no change events. The timer runs from
            // construction until Close, even while the window is hidden.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }

        // This timer event is called every second.
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if ((m_ModelList) == null)
                return;

            // Example: if index 2 of three models is shown and one model is removed, Count becomes
            // 2. The index is then reset to 0 rather than moved to the new last entry.
            if (m_ModelList.Count != m_PrevModelCnt)
            {
                // An empty list leaves nothing to select, so the labels are blanked and the index
                // is parked at 0.
                if (m_ModelList.Count == 0)
                {
                    m_ModelIdx = 0;
                    ClearInfoDisplay();
                }
                else
                {
                    if (m_ModelIdx > m_ModelList.Count - 1)
                    {
                        m_ModelIdx = 0;
                    }

                    UnselectAllModels();

                    Model curModel = (Model)m_ModelList[m_ModelIdx];
                    curModel.Selected = true;
                    DisplayModelInfo(curModel);
                }

                UpdateButtons();

                // Recorded after the redraw, so the next tick compares against the list as it is
                // now.
                m_PrevModelCnt = m_ModelList.Count;
            }
        }

        private void ClearInfoDisplay()
        {
            lblModelName.Content = "";
            lblNoOfTriangles.Content = "";
            lblVolume.Content = "";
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

            lblCubic.Content = "";
        }

        /// <summary>
        /// foreach casts each element to Model, so any other element type throws
        /// InvalidCastException. A null list throws NullReferenceException here.
        /// </summary>
        private void UnselectAllModels()
        {
            foreach (Model curModel in m_ModelList)
            {
                curModel.Selected = false;
            }
        }

        /// <summary>
        /// Public, so it can show any model, including one outside the list. It only fills labels
        /// and changes neither Selected nor m_ModelIdx.
        /// </summary>
        public void DisplayModelInfo(Model model)
        {
            // Model Name.
            string s = model.ModelName;
            // LastIndexOf returns -1 when there is no backslash, so adding 1 keeps the whole
            // string. Only backslashes are treated as path separators.
            s = s.Substring(s.LastIndexOf("\\")+1);
            // Drops the extension: "C:\parts\gear.stl" becomes "gear". A name with no '.' is kept
            // whole.
            if (s.LastIndexOf('.') >= 0)
                s = s.Remove(s.LastIndexOf('.'));
            lblModelName.Content = s;

            // Triangle Count.
            lblNoOfTriangles.Content = model.count.ToString();

            // Cubic power.
            lblCubic.Content = "3";

            // Volume.
            if (model.ModelUnits == Units.MM)
            {
                // Millimetres use two decimals; every other unit is shown as Inch with three. For
                // example, a volume of 1234.5678 becomes "1234.57 mm" here or "1234.568 Inch" in
                // the else branch.
                lblVolume.Content = model.Volume.ToString("F2")+" mm";
                lblUnits.Content = "mm";

                // Minimum
                lblMinX.Content = model.MinExtentX.ToString("F2");
                lblMinY.Content = model.MinExtentY.ToString("F2");
                lblMinZ.Content = model.MinExtentZ.ToString("F2");

                // Maximum
                lblMaxX.Content = model.MaxExtentX.ToString("F2");
                lblMaxY.Content = model.MaxExtentY.ToString("F2");
                lblMaxZ.Content = model.MaxExtentZ.ToString("F2");

                // Extent
                lblExtentX.Content = model.ExtentX.ToString("F2");
                lblExtentY.Content = model.ExtentY.ToString("F2");
                lblExtentZ.Content = model.ExtentZ.ToString("F2");

                // Center
                lblCentX.Content = model.CenterX.ToString("F2");
                lblCentY.Content = model.CenterY.ToString("F2");
                lblCentZ.Content = model.CenterZ.ToString("F2");

                lblXUnits.Content = "mm";
                lblYUnits.Content = "mm";
                lblZUnits.Content = "mm";
            }
            else
            {
                lblVolume.Content = model.Volume.ToString("F3") + " Inch";
                lblUnits.Content = "Inch";

                // Minimum
                lblMinX.Content = model.MinExtentX.ToString("F3");
                lblMinY.Content = model.MinExtentY.ToString("F3");
                lblMinZ.Content = model.MinExtentZ.ToString("F3");

                // Maximum
                lblMaxX.Content = model.MaxExtentX.ToString("F3");
                lblMaxY.Content = model.MaxExtentY.ToString("F3");
                lblMaxZ.Content = model.MaxExtentZ.ToString("F3");

                // Extent
                lblExtentX.Content = model.ExtentX.ToString("F3");
                lblExtentY.Content = model.ExtentY.ToString("F3");
                lblExtentZ.Content = model.ExtentZ.ToString("F3");

                // Center
                lblCentX.Content = model.CenterX.ToString("F3");
                lblCentY.Content = model.CenterY.ToString("F3");
                lblCentZ.Content = model.CenterZ.ToString("F3");

                lblXUnits.Content = "Inch";
                lblYUnits.Content = "Inch";
                lblZUnits.Content = "Inch";
            }

        }

        /// <summary>
        /// Selected is cleared before the bounds check, so after a move only the new current model
        /// is selected. UpdateButtons keeps Previous disabled at index 0.
        /// </summary>
        private void btnPrevious_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UnselectAllModels();

            if (m_ModelIdx > 0)
            {
                m_ModelIdx--;
                Model curModel = (Model)m_ModelList[m_ModelIdx];
                curModel.Selected = true;
                DisplayModelInfo(curModel);
            }
            
            UpdateButtons();
        }

        private void btnNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UnselectAllModels();

            // Next stops at the last entry: with three models, index 2 is not advanced.
            if (m_ModelIdx < (m_ModelList.Count - 1) )
            {
                m_ModelIdx++;
                Model curModel = (Model)m_ModelList[m_ModelIdx];
                curModel.Selected = true;
                DisplayModelInfo(curModel);
            }
            
            UpdateButtons();
        }

        /// <summary>
        /// With Count 3, index 0 enables only Next and index 2 enables only Previous. With one
        /// model or none, both are disabled, since index 0 is not below Count - 1.
        /// </summary>
        private void UpdateButtons()
        {
            if (m_ModelList == null)
            {
                return;
            }

            if (m_ModelIdx > 0)
            {
                btnPrevious.IsEnabled = true;
            }
            else
            {
                btnPrevious.IsEnabled = false;
            }

            if (m_ModelIdx < (m_ModelList.Count - 1))
            {
                btnNext.IsEnabled = true;
            }
            else
            {
                btnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Set only by Close. While it is false, Window_Closing turns any close into a hide and the
        /// timer keeps polling.
        /// </summary>
        bool m_Close = false;
        /// <summary>
        /// Runs only through a DLGModelInfo reference. A plain Window reference reaches the base
        /// Close, which leaves the timer running and gets cancelled into a hide.
        /// </summary>
        public void Close()
        {
            // A closed window cannot be shown again, so its poll of the caller's list ends here.
            dispatcherTimer.Stop();
            // Must be set before base.Close, which raises the Closing event whose handler checks
            // it.
            m_Close = true;
            base.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Close != true)
            {
                e.Cancel = true;
                Hide();
            }
        }

        // Different Show function call to enable special positioning to model info dialog.
        public void _Show(ArrayList ModelList, MainWindow Win)
        {
            MainWindow curWin = Win;

            // Each call rebinds to the given list and restarts at the first model. m_PrevModelCnt
            // is not reset, so the tick redraws only once the count differs from the last count it
            // recorded.
            m_ModelList = ModelList;
            m_ModelIdx = 0;

            UnselectAllModels();

            Owner = curWin;

            // dialog window top; it is positioned just below the button location, Model List.
            double Y = Win.Top +
                curWin.MainGrid.RowDefinitions[0].ActualHeight +
                curWin.MainGrid.RowDefinitions[1].ActualHeight +
                curWin.MainGrid.RowDefinitions[2].ActualHeight +
                curWin.MainGrid.RowDefinitions[3].ActualHeight*0.5;
            double X;

            X = Win.Left +
                curWin.MainGrid.ColumnDefinitions[0].ActualWidth;

            // Same horizontal anchor as the cube file dialog: column 0, plus half of column 1,
            // plus twice the model-info button width, minus 5. The position is computed only here,
            // not when the main window later moves.
            Left = X + curWin.MainGrid.ColumnDefinitions[1].ActualWidth*0.5 + curWin.btnModelInfo.ActualWidth*2 - 5;
            Top = Y - 435;

            // Buttons are set before the first display so they already match index 0, including
            // the empty-list case.
            UpdateButtons();

            // With an empty list nothing is selected or drawn here.
            if (m_ModelList.Count > 0)
            {
                Model curModel = (Model)m_ModelList[m_ModelIdx];
                curModel.Selected = true;
                DisplayModelInfo(curModel);
            }
            
            Show();
        }

        /// <summary>
        /// Lets the user drag the window from any point that raises this mouse event.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides only, so the timer keeps polling and _Show can bring the window back.
            Hide();
        }
	}
}
