/*
 * Swaps hover images on the toolbar buttons, positions the window's modeless dialogs, and drives
 * model loading and firmware updating. Dropped files are collected into LoadMultipleModels and
 * handed to LoadModels on a new STA thread. For each file, LoadModels asks InitializeProgressBar
 * to open the progress dialog on the UI thread, blocks on _autoResetEvent until that dialog
 * exists, and only then reads the file. The firmware path downloads a hex file, opens it through
 * BootLoader and hands polling to RunBootLoader on a background thread, which reports progress and
 * closes the dialog. ReadNumbers and ReSizeNumbers place numeric marker models along the X axis,
 * and SetVectorColor picks the GL drawing color for each vector type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Net;

using SharpGL;

using Microsoft.Win32;
using CubeInterface;
using System.Windows.Media.Media3D;
using System.Net.NetworkInformation;



namespace Norvirex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {   
        /// <summary>
        /// Places each modeless dialog in screen coordinates from the window's Left/Top and the
        /// current grid row and column sizes, so the dialogs follow the window. It reads
        /// ActualHeight and ActualWidth, which stay 0 until WPF has run layout, so before the first
        /// layout pass every offset collapses to the fixed numbers alone.
        /// </summary>
        private void UpdateDlgPositions()
        {
            double x;            
            // Vertical middle of grid row 1 in screen units: window Top plus row 0 height plus
            // half of row 1. Example: Top 100, row 0 at 50 and row 1 at 400 give 100 + 50 + 200 =
            // 350, so the orient/scale dialog below lands at Top 360.
            double middleOfWindow = Top + MainGrid.RowDefinitions[0].ActualHeight + MainGrid.RowDefinitions[1].ActualHeight * 0.5;
            // Vertical middle of grid row 3, the reference line for the dialogs tied to the lower
            // button area; the negative offsets below lift each dialog above that line.
            double middleBottom = Top + MainGrid.RowDefinitions[0].ActualHeight + MainGrid.RowDefinitions[1].ActualHeight + MainGrid.RowDefinitions[2].ActualHeight + MainGrid.RowDefinitions[3].ActualHeight * 0.5;

            // x is the left edge of grid column 1, and every dialog's Left below starts from it.
            // Example: Left 100 and column 0 width 200 give x = 300, so the orient/scale dialog
            // sits at 210.
            x = Left + MainGrid.ColumnDefinitions[0].ActualWidth;            
            m_DLGOrientScale.Left = x + -90;
            m_DLGOrientScale.Top = middleOfWindow + 10;

            
            // Centers on column 1, then shifts by half the colors button width plus a fixed
            // offset. Example: x 300, column 1 width 800, button width 60 give 300 + 400 + 30 -
            // 250 + 20 = 500.
            m_DLGColor.Left = x + MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + btnColors.ActualWidth * 0.5 + -250 + 20;
            m_DLGColor.Top = middleBottom + -325 + 20;

            
            m_DLGOptions.Left = x + MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + btnPrintOptions.ActualWidth + -140;
	        m_DLGOptions.Top = middleBottom + -380;


	        
            // The offset grows with five times btnNorvirex's width, so widening that button by 10
            // moves this dialog right by 50.
            DLGDiscover.Left = x + MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + btnNorvirex.ActualWidth * 5 + -185;
	        DLGDiscover.Top = middleBottom + -380 + 10;

            
            _DLGModelInfo.Left = x + MainGrid.ColumnDefinitions[1].ActualWidth * 0.5 + btnModelInfo.ActualWidth * 2 + -5;
	        _DLGModelInfo.Top = middleBottom + -435;


	        // The cube-file info dialog computes its own position from this window rather than
	        // from the grid values above.
	        m_DLGCubeFileInfo.UpdateDLGPosition(this);
          
	        // The progress dialog exists only while an operation is running, hence the null check;
	        // it is centered on the whole window rather than on a grid cell.
	        if (m_DLGProgress != null)
	        {
		        m_DLGProgress.Left = Left + ActualWidth * 0.5 - m_DLGProgress.ActualWidth * 0.5;
		        m_DLGProgress.Top = Top + ActualHeight * 0.5 - m_DLGProgress.ActualHeight * 0.5;
	        }       
        }

        /// <summary>
        /// Hover handlers come in enter/leave pairs, one pair per toolbar button: enter shows the
        /// image whose name ends in "1", leave restores the plain one. Each call builds a new Image
        /// and BitmapImage from a pack URI into the application's resources and replaces the
        /// button's whole Content, so anything else set as its content is lost.
        /// </summary>
        private void btnOpen_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/ImportLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        /// <summary>
        /// The handler works through sender, not a named field, so one handler can serve any
        /// Button; attached to any other element the cast throws an InvalidCastException.
        /// </summary>
        private void btnOpen_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/ImportLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnFix_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/HealLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnFix_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/HealLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnOrientScale_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/OrientScaleLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnOrientScale_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/OrientScaleLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnCenter_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/CenterLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnCenter_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/CenterLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnCreatePrntFile_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/BuildLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnCreatePrntFile_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/BuildLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnSendPrntFile_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/PrintLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnSendPrntFile_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/PrintLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnColors_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/ColorsLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnColors_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/ColorsLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnNorvirex_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/LinkCubeLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnNorvirex_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/LinkCubeLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnPrintOptions_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/SettingsLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnPrintOptions_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/SettingsLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnHelp_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/HelpLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnHelp_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/HelpLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnModelInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/ModelInfoLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnModelInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/ModelInfoLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnSave_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/SaveLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnSave_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/SaveLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnUnload_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/UnloadLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnUnload_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/UnloadLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnIsometric_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/IsoViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnIsometric_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/IsoViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        /// <summary>
        /// The single-letter view buttons B, T, Bk, F, L and R follow the same enter/leave pattern
        /// with the bottom, top, back, front, left and right view images.
        /// </summary>
        private void btnB_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/BottomViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnB_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/BottomViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnT_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/TopViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnT_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/TopViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnBk_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/BackViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnBk_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/BackViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnF_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/FrontViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnF_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/FrontViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnL_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/LeftViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnL_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/LeftViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }
        private void btnR_MouseEnter(object sender, MouseEventArgs e)
        {
            Image image1 = new Image();
            Uri uri1 = new Uri("pack://application:,,,/Image/RightViewLarge1.png");
            image1.Source = new BitmapImage(uri1);
            ((Button)sender).Content = image1;
        }
        private void btnR_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image2 = new Image();
            Uri uri2 = new Uri("pack://application:,,,/Image/RightViewLarge.png");
            image2.Source = new BitmapImage(uri2);
            ((Button)sender).Content = image2;
        }

        internal void WriteDiags(string message)
        {
            

        }        
        /// <summary>
        /// Rescales every model in platform.NumbersList in X and Y by scale, leaving Z at 1, and
        /// moves each to a fixed X slot chosen by its 1-based position i in the list. Each model
        /// then has its triangles and display list rebuilt so the change is drawn; the slot spacing
        /// depends on whether UnitFactor is above 1.
        /// </summary>
        public void ReSizeNumbers(float scale)
        {
            int i = 1;
            foreach(Model m in platform.NumbersList)
            {
                //if machne units are inch then orginal scale factor changes
                //17.7 is width of model
                //15.3 is where we want origin to be set
                if(platform.UnitFactor > 1.0f)
                {
                    // Extents are recomputed right after scaling so they match the new size before
                    // the model is moved.
                    m.XYZScaleParts(scale, scale, 1);
                    m.ComputeExtents();
                    
                    // Inch branch: the first model goes to 25.4 × 0.7 = 17.78, later ones to (i −
                    // 1) × 25.4 + 15.34, so i = 2 gives 40.74 and i = 3 gives 66.14, a spacing of
                    // 25.4.
                    if (i == 1)
                    {
                        m.AbsoluteTranslate(25.4 * 0.7, 0.0, 0.0);
                    }
                    else
                    {
                        m.AbsoluteTranslate((i - 1) * 25.4 + 15.34, 0.0, 0.0);
                    }
                    // Triangles are refreshed before the display list is rebuilt from the model.
                    UpdateModelTriangles(m);
                    CreateDisplayList(m);
                }
                else
                {
                    m.XYZScaleParts(scale, scale, 1);
                    m.ComputeExtents();
                    
                    // Other branch: the first model goes to 0.7, later ones to (i − 1) + 0.6, so i
                    // = 2 gives 1.6 and i = 3 gives 2.6, a spacing of 1.
                    if (i == 1)
                    {
                        m.AbsoluteTranslate(0.7, 0.0, 0.0);
                    }
                    else
                    {
                        m.AbsoluteTranslate((i - 1) + 0.6, 0.0, 0.0);
                    }
                    UpdateModelTriangles(m);
                    CreateDisplayList(m);
                }

                // i counts positions in NumbersList, so a model's slot depends only on list order.
                i++;
            }
        }
   

        /// <summary>
        /// Loads the files 1_cube.stl through numbers_cube.stl from the folder holding the
        /// executing assembly and appends each as a model to platform.NumbersList with its own
        /// display list. Example: numbers = 3 reads 1_cube.stl, 2_cube.stl and 3_cube.stl; zero or
        /// a negative count loads nothing.
        /// </summary>
        private int ReadNumbers(int numbers)
        {
            int error = 0;     
              
            string end = "_cube.stl";            
	        // GetExecutingAssembly().Location is the assembly's full path; GetDirectoryName trims
	        // it to the folder, and "\\" is put between folder and file name below.
	        string working = System.IO.Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().Location);
            for (int i = 1; i < numbers + 1; i++)
            {
                string file = working + "\\" + i.ToString() + end;
                // The configured model color is held per channel in 0–255 and divided by 255 to
                // give the 0–1 floats GL colors use; the last argument is one past the current
                // list count, so each added model gets the next number.
                Model m = new Model(new float[] { m_Config.global.m_ModelColor.red / 255.0f, m_Config.global.m_ModelColor.green / 255.0f, m_Config.global.m_ModelColor.blue / 255.0f },
                    m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS,
                    MODEL_TYPE.STL, platform.NumbersList.Count + 1);

                
                m.ReadSTL(file);
                // Only when UnitFactor is above 1 is the model scaled and moved, to the same slots
                // as the inch branch of ReSizeNumbers; otherwise it keeps the position read from
                // the file.
                if (platform.UnitFactor > 1.0f)
                {
                    m.XYZScaleParts(platform.UnitFactor, platform.UnitFactor, 1);
                    m.ComputeExtents();
                    
                    if (i == 1)
                    {
                        m.AbsoluteTranslate(25.4 * 0.7, 0.0, 0.0);
                    }
                    else
                    {
                        m.AbsoluteTranslate((i - 1) * 25.4 + 15.34, 0.0, 0.0);
                    }                    
                    UpdateModelTriangles(m);
                }
                // The model is added to the list before its display list is created; in the
                // non-scaled case UpdateModelTriangles is not called.
                platform.NumbersList.Add(m);
                CreateDisplayList(m);	          
            }

            return error;
        }

        /// <summary>
        /// Matches adapters by exact Name: on a match it returns that adapter's address, otherwise
        /// the address of the last adapter enumerated, or an empty string when there are no
        /// adapters.
        /// </summary>
        private string GetMacAddress(string networkName)
        {   //Get the device's MAC address determined by the chosen network interface

            string return_text = "";

            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // PhysicalAddress.ToString gives the address bytes as hex digits with no
                // separators.
                string address = adapter.GetPhysicalAddress().ToString();

                if (adapter.Name.CompareTo(networkName) == 0)
                {
                    return address;
                }
                // Keeps the latest address so a name with no match still returns a value.
                return_text = address;
            }
            return return_text;
        }

        /// <summary>
        /// Runs on a background thread launched by LoadNewCubeFirmware. It starts programming and
        /// verifying, then polls BootLoader.GetProgress every 500 ms until it reports 4 or more.
        /// Afterwards it closes the progress dialog and reports success or failure from
        /// GetUpdateOK.
        /// </summary>
        private void RunBootLoader()
        {
            int progress;
            
            BootLoader.ProgramVerify();            
            while ((progress = BootLoader.GetProgress()) < 4)
            {
                // Dividing by 4.0 keeps the math in double, so steps 0 to 3 show 0, 25, 50 and 75
                // percent; integer division by 4 would give 0 for each of them.
                SetProgress((progress / 4.0) * 100, "Updating Firmware");
                Thread.Sleep(500);
            }
			CloseProgressDlg();
			
			if (BootLoader.GetUpdateOK())
				DisplayMessageBox("Firmware Successfully Updated");
			else
				DisplayMessageBox("Error in updating firmware:\rFirmware update aborted");
        }


        /// <summary>
        /// Opens a fresh progress dialog on the UI thread and signals _autoResetEvent once it is
        /// showing. Called from a worker thread, it posts itself to the Dispatcher and returns at
        /// once, so the caller has to wait on _autoResetEvent before relying on the dialog, as
        /// LoadModels does.
        /// </summary>
        private void InitializeProgressBar()
        {
            
            //Dialogs are typically modeless with a MainWindow as Owner

            if (Dispatcher.CheckAccess())
            {                   

                // Any earlier progress dialog is closed first so it is not left open behind the
                // new one.
                CloseProgressDlg();
                m_DLGProgress = new DLGProgress(true);
                m_DLGProgress.Owner = this;
                m_DLGProgress.Show();
               

                ClearProgress();

                // Signaled last, after the dialog is shown and cleared; an AutoResetEvent stays
                // signaled until one waiter passes, so a caller on the UI thread that waits
                // afterwards also goes through.
                _autoResetEvent.Set();
                return;
            }
            Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new DELEGATE_VoidVoid(InitializeProgressBar));
        }

        /// <summary>
        /// Walks LoadMultipleModels in order and loads each file by its extension, compared
        /// case-insensitively. A .cube file loads only while no cube is loaded and the platform has
        /// no models; .creation and .stl files load only while no cube is loaded. Any other file,
        /// including a .cube arriving after models exist, gets an "Unload all models" message
        /// instead.
        /// </summary>
        public void LoadModels()
        {             
            foreach (string fileName in LoadMultipleModels)
            {   //this involves because several model names can be selected, I want to load a cube first to establish the initial starting position.
                //then any other models can then be added relative to the cube

                //extract extension from filename
                string extension = Path.GetExtension(fileName);

                //load cube file format
                if (String.Compare(extension, ".cube", true) == 0 && CubeLoaded == false && platform.ModelList.Count == 0)
                {
                    // Each load keeps the same order: disable the matching buttons, record which
                    // read is in progress, ask for the progress dialog, block on _autoResetEvent
                    // until the UI thread has shown it, and only then read the file.
                    CubeReadButtonDisable();
                    m_Progress = PROGRESS.ReadCube;
                    InitializeProgressBar();
                    _autoResetEvent.WaitOne();
                    LoadCubeFile(fileName);
                }
                //load creation file format
                else if (String.Compare(extension, ".creation", true) == 0 && CubeLoaded == false)
                {
                    STLReadButtonDisable();
                    m_Progress = PROGRESS.ReadCreation;
                    InitializeProgressBar();                    
                    _autoResetEvent.WaitOne();
                    ReadCreation(fileName);
                }
                else if (String.Compare(extension, ".stl", true) == 0 && CubeLoaded == false)
                {
                    // An .stl whose path equals an existing model's ModelName exactly, with case
                    // counted, is skipped with a message instead of being loaded twice.
                    bool same = false;
                    foreach (Model m in platform.ModelList)
                    {
                        if (fileName == m.ModelName)
                        {
                            same = true;
                            break;  //already exists;
                        }
                    }
                    if (!same)  //new model
                    {
                        STLReadButtonDisable();
                        m_Progress = PROGRESS.ReadSTL;
                        InitializeProgressBar();
                        _autoResetEvent.WaitOne();
                        ReadSTL(fileName);
                    }
                    else
                    {
                        // Only the bare file name, without folder or extension, appears in the
                        // message.
                        string justNameOfFile = Path.GetFileNameWithoutExtension(fileName);
                        DisplayMessageBox(justNameOfFile + "\r is already loaded");
                    }
                }
                else //other than these extensions - probably unknown
                {   //DON'T LOAD a stl file if the state is wrong                        
                  string justNameOfFile = Path.GetFileNameWithoutExtension(fileName);
                    DisplayMessageBox("Unload all models\r Before loading:" + justNameOfFile);
                }
                

            }//end for each in LoadMultipleModels
        }
        /// <summary>
        /// Asks the user to confirm, downloads the hex file for the configured cube model and
        /// starts the boot loader update. Version and prompt default to FirmwareVersion and switch
        /// to FirmwareVersion2 when the model is MODEL.CUBE2. Any exception anywhere in the
        /// sequence closes the progress dialog and shows its message.
        /// </summary>
        public void LoadNewCubeFirmware()
        {
            try
            {
                string fwVersionSelected = FirmwareVersion;
                string msgInfo = "Cube Model is set to\r \"Cube\" on settings window.\rUpdate 1st Gen Cube Firmware?";
                
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    fwVersionSelected = FirmwareVersion2;
                    msgInfo = "Cube Model is set to\r \"2nd Gen Cube\" on settings window.\rUpdate 2nd Gen Cube Firmware?";
                }
                
                bool bootLoaderDetected;
                int hexFileResult;
                DLGMessageBox msg = new DLGMessageBox();
                MessageBoxResult result = msg._ShowDialog(this, msgInfo);

                if (result == MessageBoxResult.Yes)
                {
                    WebClient webClient = new WebClient();
                    // Example: a version string "1.2" gives the file name cube_v1.2.hex, which is
                    // saved under a Cube folder in the user's roaming application data.
                    string file = "cube_v" + fwVersionSelected + ".hex";
                    string url = "http://firmware.example/public/cube/" + file;
                    string tempFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Cube\\" + file;

                    try
                    {
                        webClient.DownloadFile(url, tempFile);
                    }
                    catch (Exception e)
                    {
                        DisplayMessageBox("Firmware download error:\rCheck Internet Connection.\r" + e.Message);
                        file = "";
                        tempFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    }
                    // BootLoader is initialised and a new progress dialog is opened at 0 percent
                    // before the device is probed, so the dialog is up during detection.
                    BootLoader.InitUpdate();
                    CloseProgressDlg();
                    m_DLGProgress = new DLGProgress(true);
                    m_DLGProgress.Owner = this;
                    m_DLGProgress.Show();
                    

                    SetProgress(0.0, "Updating Firmware");
                    bootLoaderDetected = BootLoader.DetectBootloader();
                    if (bootLoaderDetected == true)
                    {                        
                        // OpenHexFile takes folder and file name separately. A result of 0 starts
                        // RunBootLoader on the background thread, 1 closes the dialog with a
                        // read-error message, and 2 closes it with no message.
                        hexFileResult = BootLoader.OpenHexFile(Path.GetDirectoryName(tempFile), Path.GetFileName(tempFile));
                        if (hexFileResult == 0)
                        {
                            // The launch returns at once; RunBootLoader closes the dialog and
                            // reports the outcome itself.
                            m_BackgrndThread.Launch(new DELEGATE_VoidVoid(RunBootLoader), "RunBootLoader");
                        }
                        else if (hexFileResult == 1)
                        {                            
                            CloseProgressDlg();
                            DisplayMessageBox("Firmware updated error:\rError reading firmware file");
                        }
                        else if (hexFileResult == 2)
                        {                            
                            CloseProgressDlg();
                        }
                    }
                    else
                    {                        
                        // Without a detected boot loader nothing is sent, and the dialog is closed
                        // with an error.
                        CloseProgressDlg();
                        DisplayMessageBox("Firmware updated error:\rBoot loader not detected");
                    }
                }
            }
            catch (Exception e)
            {
                string errtxt = e.Message;
                CloseProgressDlg();
                DisplayMessageBox("Firmware updated error:\r" + errtxt);
            }
        }

        /// <summary>
        /// Replaces LoadMultipleModels with every path in a dropped file list and loads them on a
        /// new thread, so this handler returns and the UI thread stays free to show the progress
        /// dialog. A drop with no file list leaves the list empty and loads nothing.
        /// </summary>
        private void DropModel(object sender, DragEventArgs e)
        {
            LoadMultipleModels.Clear();
           if(e.Data is System.Windows.DataObject)
                if (((DataObject)e.Data).ContainsFileDropList())
                {
                    foreach (string fileName in ((DataObject)e.Data).GetFileDropList())
                    {
                        LoadMultipleModels.Add(fileName);
                    }

                    //we must now load all models on our models list in order
                    //We'll spawn a new thread so that we can put up the progress bar
                    Thread thread = new Thread(new ThreadStart(this.LoadModels));
                    // WPF needs single-threaded apartment threads for UI objects, so the worker is
                    // set to STA before Start.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    if (thread.IsAlive == false)
                        Thread.Sleep(100);
                }
       
        }
        /// <summary>
        /// Sets the current GL drawing color for the given vector type, which OpenGL applies to
        /// vertices drawn afterwards. Standard and print types use m_SelectedColor, while support,
        /// lift, speed and position types use fixed colors. A type not listed sets no color, so the
        /// previous one stays in effect.
        /// </summary>
        private void SetVectorColor(int vectorType)
        {
            switch (vectorType)
            {
                case Config.GLSupport.VERTEX_STANDARD:
                    {
                        // m_SelectedColor is read as three floats in red, green, blue order.
                        gl.Color(m_SelectedColor[0], m_SelectedColor[1], m_SelectedColor[2]);  //latest color
                        break;
                    }
                case Config.GLSupport.VERTEX_SUPPORT:
                    {
                        gl.Color(1.0f,0.49803f,0.0f);  //orange
                        break;
                    }
                case Config.GLSupport.ADAPTIVE_LIFT:
                    {                        
                        gl.Color(1.0f, 0.49803f, 0.0f);  //orange
                        break;
                    }

                case Config.GLSupport.ADAPTIVE_PRINT:
                    {

                        gl.Color(m_SelectedColor[0], m_SelectedColor[1], m_SelectedColor[2]);  //latest color
                        break;
                    }
                case Config.GLSupport.VECTRA_SUPPORT:
                    {
                        gl.Color(1.0f, 0.49803f, 0.0f);  //orange
                        break;
                    }
                case Config.GLSupport.VECTRA_PRINT:
                    {
                        gl.Color(m_SelectedColor[0], m_SelectedColor[1], m_SelectedColor[2]);  //latest color
                        break;
                    }
                case Config.GLSupport.ADAPTIVE_ACCEL:
                    {
                        // ADAPTIVE_ACCEL and HIGH_SPEED use green 0.5 rather than 0.49803, a
                        // slightly different orange from the support types.
                        gl.Color(1.0f, 0.5f, 0.0f);  //orange
                        break;
                    }
                case Config.GLSupport.VECTRA_STANDARD:
                    {
                        gl.Color(m_SelectedColor[0], m_SelectedColor[1], m_SelectedColor[2]);  //latest color
                        break;
                    }                                
                case Config.GLSupport.HIGH_SPEED:
                    {
                        gl.Color(1.0f, 0.5f, 0.0f);  //orange
                        break;
                    }                                
                case Config.GLSupport.ADAPTIVE_RAPID:
                    {
                        gl.Color(1.0f, 1.0f, 0.0f);  //yellow                        
                        break;
                    }
                // Both color vertex types share the same pink.
                case Config.GLSupport.VERTEX_COLOR:
                case Config.GLSupport.VERTEX_COLOR_SEC:
                    {
                        gl.Color(1.0f, 0.11f, 0.68f);  //pink                        
                        break;
                    }
                case Config.GLSupport.CURRENT_POSITION:
                    {
                        gl.Color(0.85f, 0.53f, 0.1f);  //brown
                        break;
                    }
                case Config.GLSupport.APPROACH:
                    {
                        gl.Color(0.91f, 0.76f, 0.65f);  //tan
                        break;
                    }
                case Config.GLSupport.LIFT:
                    {
                        gl.Color(0.9f, 0.91f, 0.98f); //Lavender                        
                        break;
                    }
                
                   
            }
        }
    }
}
