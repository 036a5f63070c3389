/*
 * Handles the main window's mouse, keyboard and button input for a 3D platform view, and selects
 * and transforms the models placed on it. Button-down handlers convert window positions to
 * viewport coordinates through xOffset and yOffset and store them in m_SelectedPoint and
 * m_LeftMouseDownPoint. GLctrl_MouseMove then uses those points, together with ActionMode and
 * MouseStatus, to translate selected models or to rotate, pan or zoom the view, and a left release
 * that barely moved picks a model. Key handlers maintain KeyState and HK_State, which decide
 * between picking, dragging and arrow-key moves. The Apply methods push orientation dialog values
 * onto models and keep the last applied values in the Previous fields, so each stored property
 * only receives the change since then.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;

using CubeInterface;
using SharpGL;
using System.Windows.Shapes;


namespace Norvirex
{
    /// <summary>
    /// Delegates
    /// </summary>
    public delegate void DELEGATE_VoidInt(int modelID);
    /// <summary>
    /// Each delegate type names a void method taking one argument of the given type, so such a
    /// method can be passed around as a callback, for example to Dispatcher.BeginInvoke.
    /// </summary>
    public delegate void DELEGATE_VoidRectangle(Rectangle rectangle);
    public delegate void DELEGATE_VoidTextBlock(TextBlock textBlock);
    public delegate void DELEGATE_VoidBitmapSource(BitmapSource bitmapSource);
    public delegate void DELEGATE_VoidSaveFileDialog(SaveFileDialog fileDialog);


    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every model's extents are recomputed before autoPartPlacement is called, so placement
        /// starts from the models' current bounds. Afterwards the model info dialog is refreshed,
        /// because placement may have moved the model it shows.
        /// </summary>
        private void btnCenter_Click(object sender, RoutedEventArgs e)
        {
            foreach (Model model in platform.ModelList)
            {
                model.ComputeExtents();
            }

            {
                float unitFactor;

                // The print mode spacing is used as is unless the default units are millimetres,
                // in which case both spacings are multiplied by platform.IN_MM before being passed
                // on.
                unitFactor = 1.0f;
                if(m_Config.global.DefaultUnits == Units.MM)
                {
                    unitFactor = platform.IN_MM;
                }

                autoPartPlacement(m_Config.CurrentPrintMode.CUBE_AUTO_PLACE_XSPACING * unitFactor,
                                  m_Config.CurrentPrintMode.CUBE_AUTO_PLACE_YSPACING * unitFactor);

                {
                    int modelIndex;

                    // The index is counted by hand because the info dialog tracks its model by
                    // position in ModelList. Only the model at _DLGModelInfo.ModelIdx is
                    // redisplayed, and none is when that index is outside the list.
                    modelIndex = 0;
                    foreach(Model model in platform.ModelList)
                    {
                        if (_DLGModelInfo.ModelIdx == modelIndex)
                        {
                            _DLGModelInfo.DisplayModelInfo(model);
                        }
                        modelIndex++;
                    } // foreach(Model...
                } // modelIndex
            } // unitFactor
        } // btnCenter_Click()



        /// <summary>
        /// The help PDF path is built from the directory of the running assembly plus the
        /// configured file name. Process.Start then opens the file through its shell association,
        /// and any exception it raises goes to the caller.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            string exeDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 

            // the help file is found at the install directory
            string pdfHelpFilePath = exeDirectory + "\\" + m_Config.global.HelpPDFFileName; 
            Process.Start(pdfHelpFilePath);
        }


        /// <summary>
        /// Opens a web site in the default browser by passing its address to Process.Start.
        /// </summary>
        private void btnNorvirex_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.norvirex.com");
        }


        /// <summary>
        /// The window closes only when the confirmation dialog returns Yes. Any other result leaves
        /// it open, and btnCloseTop_Click behaves the same way.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DLGMessageBox DlgMsgBox = new DLGMessageBox();
            MessageBoxResult result = DlgMsgBox._ShowDialog(this, "Are you sure you want to exit?");
            if (result == MessageBoxResult.Yes)
                this.Close();
        }


        /// <summary>
        /// Converts the pointer movement since m_SelectedPoint from viewport pixels into world
        /// units for the current orthographic view and writes it into TranslateVector. It returns
        /// true only when some component exceeds DOUBLE_TOLERANCE. As a side effect it stores the
        /// pixel-to-unit ratios in m_RatioInX and m_RatioInY.
        /// </summary>
        private bool CalculateTranslationVector(System.Windows.Point point, ref float[] TranslateVector)
        {
            bool translate;

            // The vector is zeroed first, so views without a case below, such as the isometric
            // view, produce a zero vector and a false result.
            TranslateVector[0] = TranslateVector[1] = TranslateVector[2] = 0.0f;
            // Each ratio is the view volume span divided by the viewport size in pixels. For
            // example, a span of 200 units shown across 400 pixels gives 0.5 units per pixel, so a
            // 10 pixel drag to the right moves 5 units along X in the top view.
            m_RatioInX = (float)(ViewVolume[1] - ViewVolume[0]) / my_cx;
            m_RatioInY = (float)(ViewVolume[3] - ViewVolume[2]) / my_cy;

            switch (CurrentView)
            {
                // Screen Y grows downward, so the top view negates the vertical term to make an
                // upward drag positive Y. The bottom view keeps screen-down as positive Y.
                case View.TopView:
                    TranslateVector[0] = m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[1] = -m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    TranslateVector[2] = 0.0f;
                    break;

                case View.BottomView:
                    TranslateVector[0] = m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[1] = m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    TranslateVector[2] = 0.0f;
                    break;

                // Side views map horizontal drags to Y and vertical drags to Z, with screen-down
                // as negative Z. The left view negates the horizontal term relative to the right
                // view.
                case View.LeftView:
                    TranslateVector[0] = 0.0f;
                    TranslateVector[1] = -m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[2] = -m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    break;

                case View.RightView:
                    TranslateVector[0] = 0.0f;
                    TranslateVector[1] = m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[2] = -m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    break;

                // Front and back views both map horizontal drags to X, with opposite signs, and
                // vertical drags to negative Z.
                case View.FrontView:
                    TranslateVector[0] = m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[1] = 0.0f;
                    TranslateVector[2] = -m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    break;

                case View.BackView:
                    TranslateVector[0] = -m_RatioInX * (float)(point.X - m_SelectedPoint.X);
                    TranslateVector[1] = 0.0f;
                    TranslateVector[2] = -m_RatioInY * (float)(point.Y - m_SelectedPoint.Y);
                    break;
            }

            // Any component above the tolerance counts as movement. A drag that produces only
            // rounding-sized values returns false.
            translate = false;
            if ((Math.Abs(TranslateVector[0]) > DOUBLE_TOLERANCE) ||
                (Math.Abs(TranslateVector[1]) > DOUBLE_TOLERANCE) ||
                (Math.Abs(TranslateVector[2]) > DOUBLE_TOLERANCE))
            {
                translate = true;
            }

            return translate;
        } // CalculateTranslationVector()



        /// <summary>
        /// While either button is held, this turns the current pointer position into a model
        /// translation or a trackball view change. With no button held it puts ActionMode back to
        /// Picking.
        /// </summary>
        private void GLctrl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            int dx, dy;
            System.Windows.Point point;

           if (e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
           {
               // The offsets computed in the latest button-down handler are subtracted so the
               // point shares the viewport coordinates of m_SelectedPoint and
               // m_LeftMouseDownPoint.
               point = e.GetPosition(this);
               point.X -= xOffset;
               point.Y -= yOffset;
               this.PointToScreen(point);

               dx = (int)(point.X - m_LeftMouseDownPoint.X);
               dy = (int)(point.Y - m_LeftMouseDownPoint.Y);


               // Translation starts only once the pointer is at least 9 pixels from the press
               // point; 81 is 9 squared, which avoids a square root. For example, dx 6 and dy 7
               // give 85 and move the models, while dx 5 and dy 6 give 61 and do not.
               if (((dx * dx) + (dy * dy) >= 81) && (ActionMode == Action.Translate))
               {
                   bool translate;
                   float[] translationVector = new float[3];

                   translate = CalculateTranslationVector(point, ref translationVector);
                   foreach (Model model in platform.ModelList)
                   {
                       if (model.Selected)
                       {
                           // Only the X and Y components are passed, so models move within the
                           // platform plane. A Z component computed for a side or front view is
                           // not applied.
                           model.RelativeTranslate(translationVector[0], translationVector[1]);
                       }
                   }

                   // m_SelectedPoint advances after each step, so the next event translates only
                   // by the increment since this one. m_LeftMouseDownPoint stays fixed for the
                   // threshold test.
                   m_SelectedPoint.X = point.X;
                   m_SelectedPoint.Y = point.Y;
               }

               // If in Track Ball Mode
               if (ActionMode == Action.TrackBall &&
                   point.X <= my_cx && point.X >= 0 && point.Y <= my_cy && point.Y >= 0)
               {
                   // The trackball action only runs while the point lies inside the my_cx by my_cy
                   // viewport. MouseStatus, which the button and wheel handlers set, chooses
                   // between rotating, panning and zooming.
                   switch (MouseStatus)
                   {
                       case MouseState.LeftMouseDown: // Rotate
                           ViewRotate(point);
                           break;
                       case MouseState.RightMouseUp: // Pan
                           break;
                       case MouseState.RightMouseDown: // Pan
                           ViewPan(point);
                           break;
                       case MouseState.MouseWheel:
                           ViewZoom(point);
                           break;
                   }
               }
           }
           else
           {
               // Any move with no button held returns to picking, which ends a translate or
               // trackball drag.
               ActionMode = Action.Picking;
           }
       } // GLctrl_MouseMove()


        

        /// <summary>
        /// Records where the left button went down, in viewport coordinates, and chooses the drag
        /// action from KeyState. Left Alt picks a model immediately, left Ctrl in the top view
        /// starts translation, and anything else starts trackball rotation.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point point;

            point = e.GetPosition(this);

            int screenh = (int)SystemParameters.PrimaryScreenWidth;
            int screenv = (int)SystemParameters.PrimaryScreenHeight;

            int h, w;

            // Calculate offset for 3D model.
            Size window = ((Border)this.Content).RenderSize;
            // xOffset centres the viewport horizontally in the content border, and yOffset divides
            // the spare height by 1.8 and adds 30. For example, a 1000 by 800 border around a 600
            // by 500 viewport gives xOffset 200 and yOffset 166 + 30 = 196.
            h = (int)window.Height;
            w = (int)((Border)this.Content).RenderSize.Width;

            xOffset = ((w - my_cx) / 2);
            yOffset = (int)(((h - my_cy) / 1.8f));

            //hack
            yOffset += 30;
            //hack

            m_SelectedPoint.X = point.X - xOffset;
            m_SelectedPoint.Y = point.Y - yOffset;

            // The press point is kept apart from m_SelectedPoint because GLctrl_MouseMove moves
            // m_SelectedPoint during a drag. Both the 9 pixel drag threshold and the click test on
            // release measure from this fixed start.
            m_LeftMouseDownPoint.X = m_SelectedPoint.X;
            m_LeftMouseDownPoint.Y = m_SelectedPoint.Y;

            // KeyState is set by Window_KeyDown and cleared on any key release or left-button
            // release. PickPart's result goes to SelectModel, which clears every selection for an
            // ID below 1.
            if (this.KeyState == System.Windows.Input.Key.LeftAlt)
            {
                SelectModel(PickPart(m_SelectedPoint));
            }
            else if (this.KeyState == System.Windows.Input.Key.LeftCtrl &&
                (CurrentView == View.TopView))
            {
                ActionMode = Action.Translate;
            }
            else
            {
                ActionMode = Action.TrackBall;
            }

            // MouseStatus keeps this value until another button or wheel handler changes it, so
            // later moves with the button held keep rotating.
            MouseStatus = MouseState.LeftMouseDown;
        } //OnMouseLeftButtonDown


        /// <summary>
        /// Computes the same offsets as the left-button handler but leaves m_LeftMouseDownPoint and
        /// KeyState alone. A right drag therefore always pans through the trackball path in
        /// GLctrl_MouseMove, whatever modifier is held.
        /// </summary>
        private void OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point point;
            point = e.GetPosition(this);

            int screenh = (int)SystemParameters.PrimaryScreenWidth;
            int screenv = (int)SystemParameters.PrimaryScreenHeight;

            int h, w;

            // Calculate offset for 3D model.
            Size window = ((Border)this.Content).RenderSize;
            h = (int)window.Height;
            w = (int)((Border)this.Content).RenderSize.Width;

            xOffset = ((w - my_cx) / 2);
            yOffset = (int)(((h - my_cy) / 1.8f));

            //hack
            yOffset += 30;
            //hack

            m_SelectedPoint.X = point.X - xOffset;
            m_SelectedPoint.Y = point.Y - yOffset;

            // With RightMouseDown as the status, GLctrl_MouseMove calls ViewPan while the right
            // button stays down.
            MouseStatus = MouseState.RightMouseDown;
            ActionMode = Action.TrackBall;

        } // OnMouseRightButtonDown()


        /// <summary>
        /// Zooms at once at the wheel position rather than waiting for a move. The stored
        /// m_SelectedPoint is shifted by e.Delta on both axes relative to the point given to
        /// ViewZoom. A notch away from the user (+120) puts it 120 pixels right and below, and a
        /// notch toward the user (-120) puts it above and left.
        /// </summary>
        private void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            System.Windows.Point point;
            point = e.GetPosition(this);

            int screenh = (int)SystemParameters.PrimaryScreenWidth;
            int screenv = (int)SystemParameters.PrimaryScreenHeight;

            int h, w;

            // Calculate offset for 3D model.
            Size window = ((Border)this.Content).RenderSize;
            h = (int)window.Height;
            w = (int)((Border)this.Content).RenderSize.Width;

            xOffset = ((w - my_cx) / 2);
            yOffset = (int)(((h - my_cy) / 1.8f));

            //hack
            yOffset += 30;
            //hack

            m_SelectedPoint.X = point.X - xOffset + e.Delta;
            m_SelectedPoint.Y = point.Y - yOffset + e.Delta;

            MouseStatus = MouseState.MouseWheel;
            point.X -= xOffset;
            point.Y -= yOffset;
            ViewZoom(point);
        }

        /// <summary>
        /// Only ActionMode is reset here. MouseStatus stays RightMouseDown until the next button or
        /// wheel event sets it.
        /// </summary>
        private void OnMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ActionMode = Action.Picking;
        }


        /// <summary>
        /// Ends a left drag and treats the release as a click when it lands close to the press
        /// point. In that case it picks the model under the pointer and selects it.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point point;
            ActionMode = Action.Picking;
            point = e.GetPosition(this);

            int screenh = (int)SystemParameters.PrimaryScreenWidth;
            int screenv = (int)SystemParameters.PrimaryScreenHeight;

            int h, w;
            int dx, dy;

            // Calculate offset for 3D model.
            Size window = ((Border)this.Content).RenderSize;
            h = (int)window.Height;
            w = (int)((Border)this.Content).RenderSize.Width;

            xOffset = ((w - my_cx) / 2);
            yOffset = (int)(((h - my_cy) / 1.8f));

            //hack
            yOffset += 30;
            //hack

            m_SelectedPoint.X = point.X - xOffset;
            m_SelectedPoint.Y = point.Y - yOffset;

            dx = (int)(m_SelectedPoint.X - m_LeftMouseDownPoint.X);
            dy = (int)(m_SelectedPoint.Y - m_LeftMouseDownPoint.Y);

            // A release less than 5 pixels from the press on both axes counts as a click; a move
            // of (4, -3) picks, while (5, 0) does not. A move such as (6, 6) neither picks nor, at
            // 72 squared pixels, reaches the 81 needed to translate.
            if ((Math.Abs(dx) < 5) && (Math.Abs(dy) < 5))
            {
                SelectModel(PickPart(m_SelectedPoint));
            }
            // Clearing KeyState means a held modifier affects only this press, until
            // Window_KeyDown sets it again.
            this.KeyState = System.Windows.Input.Key.Clear;
        } // OnMouseLeftButtonUp()



        /// <summary>
        /// Shows the DLGDiscover dialog, passing this window and the current configuration.
        /// </summary>
        private void btnAddCube_Click(object sender, RoutedEventArgs e)
        {
            DLGDiscover._Show(this, m_Config);
        } // btnAddCube_Click()



        /// <summary>
        /// CurrentView is set before isoView runs. After that, drags in this view make
        /// CalculateTranslationVector return a zero vector.
        /// </summary>
        private void btnIsometric_Click(object sender, RoutedEventArgs e)
        {
            CurrentView = View.IsometricView;
            isoView();
        } // btnIsometric_Click()


        /// <summary>
        /// Verifies each model that did not come from a creation file. For each one it writes the
        /// model's working STL when the model is selected or is the only one, calls verify with the
        /// working file, a result file name and an option, and then reloads the result through
        /// LoadVerifiedSTL. When the loop ends it sets progress to idle, clears and closes the
        /// progress dialog, and re-enables the buttons.
        /// </summary>
        private void Verify()
        {
            string[] ValidStrArray = new String[4];

            // m_Progress reads Verify for the whole loop, so anything checking it sees
            // verification under way until every model is done.
            this.m_Progress = PROGRESS.Verify;
            // Verify all Models

            foreach (Model model in platform.ModelList)
            {
                if (model.CreationFile == false)
                {
                    //if the model is selected save it out.
                    if (model.Selected || platform.ModelList.Count == 1)
                    {
                        // On a platform with several models, an unselected model is not rewritten.
                        // verify then reads whatever working file already exists for it.
                        model.WriteSTL(model.ModelWorkName);
                    }
                    // setup parameters for validation command
                    m_CurrentModelName = model.ModelName;

                    ValidStrArray[0] = "verify";
                    ValidStrArray[1] = model.ModelWorkName;      // name of file to be verified
                    ValidStrArray[2] = model.ModelWorkName;
                    // The result name inserts "_v" before the last '.', so "part.stl" becomes
                    // "part_v.stl" and "C:\my.dir\part.stl" becomes "C:\my.dir\part_v.stl". The
                    // name must contain a '.', because Insert throws when given index -1.
                    ValidStrArray[2] = ValidStrArray[2].Insert(ValidStrArray[2].LastIndexOf("."), "_v");                 // result file
                    ValidStrArray[3] = "-vmf";

                    // The count passed to verify matches the four array entries filled in above.
                    verify(4, ValidStrArray);
                    verifyAbort(0);

                    //reload the verified model file
                    LoadVerifiedSTL(model);
                }
            }

            // These steps run once after the loop, even when no model needed verifying.
            this.m_Progress = PROGRESS.Idle;

            this.ClearProgress();

            this.CloseProgressDlg();

            
            EnblAllButtons();
        } // Verify()



        /// <summary>
        /// Replaces a model's geometry with its verified result file, named by the same "_v" rule
        /// that Verify uses, and points ModelName and ModelWorkName at that file. If the file does
        /// not exist, the model is left unchanged. When called off the UI thread, it queues itself
        /// on the Dispatcher and returns at once, so the caller does not wait for the reload.
        /// </summary>
        private void LoadVerifiedSTL(Model model)
        {
            if (this.Dispatcher.CheckAccess())
            {
                string verifiedSTLname;
                FileInfo fileInfo;
                verifiedSTLname = model.ModelWorkName;

                // Because the working name already ends in "_v" after one reload, verifying the
                // same model again looks for part_v_v.stl.
                verifiedSTLname = verifiedSTLname.Insert(verifiedSTLname.LastIndexOf("."), "_v");

                fileInfo = new FileInfo(verifiedSTLname);
                if (fileInfo.Exists)
                {
                    model.ReadSTL(verifiedSTLname);
                    model.ModelName = verifiedSTLname;
                    model.ModelWorkName = verifiedSTLname;
                    // The fixed triangles are shown only once their display list is rebuilt.
                    CreateDisplayList(model);
                }
            }
            else
            {
                DELEGATE_VoidModel delegateFunc = LoadVerifiedSTL;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateFunc, model);
            }
        } // LoadVerifiedSTL()



        /// <summary>
        /// Enables the buttons that the disable methods below turn off, plus the view, colour, help
        /// and options buttons. When called off the UI thread, it requeues itself on the
        /// Dispatcher, so Verify can call it from any thread.
        /// </summary>
        private void EnblAllButtons()
        {
            if (this.Dispatcher.CheckAccess())
            {
                btnOrientScale.IsEnabled = true;
                btnModelInfo.IsEnabled = true;
                btnFix.IsEnabled = true;
                btnOpen.IsEnabled = true;
                btnUnload.IsEnabled = true;
                btnSave.IsEnabled = true;
                btnCreatePrntFile.IsEnabled = true;
                btnSendPrntFile.IsEnabled = true;
                btnIsometric.IsEnabled = true;
                btnT.IsEnabled = true;
                btnB.IsEnabled = true;
                btnL.IsEnabled = true;
                btnR.IsEnabled = true;
                btnBk.IsEnabled = true;
                btnF.IsEnabled = true;
                btnCenter.IsEnabled = true;
                btnColors.IsEnabled = true;
                btnNorvirex.IsEnabled = true;
                btnHelp.IsEnabled = true;
                btnPrintOptions.IsEnabled = true;
            }
            else
            {
                DELEGATE_VoidVoid handler = EnblAllButtons;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, handler);
            }
        } // EnblAllButtons()


        /// <summary>
        /// Disables the editing and file buttons but enables btnUnload and btnSendPrntFile,
        /// marshalling to the UI thread when needed. Buttons not listed keep their current state.
        /// </summary>
        private void CubeReadButtonEnable()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.btnOrientScale.IsEnabled = false;
                this.btnFix.IsEnabled = false;
                this.btnOpen.IsEnabled = false;
                this.btnUnload.IsEnabled = true;
                this.btnSave.IsEnabled = false;
                this.btnCreatePrntFile.IsEnabled = false;
                this.btnSendPrntFile.IsEnabled = true;
                this.btnCenter.IsEnabled = false;
            }
            else
            {
                DELEGATE_VoidVoid callBack;
                callBack = CubeReadButtonEnable;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, callBack);
            }
        } // CubeReadButtonEnable()


        
        /// <summary>
        /// Disables the same eight buttons that CubeReadButtonEnable sets, including btnUnload and
        /// btnSendPrntFile.
        /// </summary>
        private void CubeReadButtonDisable()
        {
            if (this.Dispatcher.CheckAccess())
            {
                btnOrientScale.IsEnabled = false;
                btnFix.IsEnabled = false;
                btnOpen.IsEnabled = false;
                btnUnload.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnCreatePrntFile.IsEnabled = false;
                btnSendPrntFile.IsEnabled = false;
                btnCenter.IsEnabled = false;
            }
            else
            {
                DELEGATE_VoidVoid callBack = CubeReadButtonDisable;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, callBack);
            }
        } // CubeReadButtonDisable()



        /// <summary>
        /// Disables seven buttons, leaving btnOrientScale as it is. There is no Dispatcher check,
        /// so it has to run on the UI thread; WPF throws InvalidOperationException when a control
        /// is touched from another thread.
        /// </summary>
        private void OnFixButtonEnbl()
        {
            this.btnFix.IsEnabled = false;
            this.btnOpen.IsEnabled = false;
            this.btnUnload.IsEnabled = false;
            this.btnSave.IsEnabled = false;
            this.btnCreatePrntFile.IsEnabled = false;
            this.btnSendPrntFile.IsEnabled = false;
            this.btnCenter.IsEnabled = false;
        } // OnFixButtonEnbl()


        /// <summary>
        /// Disables btnModelInfo and seven other file and edit buttons, queuing itself on the
        /// Dispatcher when called off the UI thread. btnOrientScale is not touched.
        /// </summary>
        private void STLReadButtonDisable()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.btnModelInfo.IsEnabled = false;
                this.btnFix.IsEnabled = false;
                this.btnOpen.IsEnabled = false;
                this.btnUnload.IsEnabled = false;
                this.btnSave.IsEnabled = false;
                this.btnCreatePrntFile.IsEnabled = false;
                this.btnSendPrntFile.IsEnabled = false;
                this.btnCenter.IsEnabled = false;
            }
            else
            {
                DELEGATE_VoidVoid callBack;
                callBack = STLReadButtonDisable;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, callBack);
            }
        } // STLReadButtonDisable()


        /// <summary>
        /// Disables six buttons, leaving btnCenter, btnModelInfo and btnOrientScale as they are.
        /// Like OnFixButtonEnbl, it has no Dispatcher check and must run on the UI thread.
        /// </summary>
        private void STLWriteButtonDisable()
        {
            this.btnFix.IsEnabled = false;
            this.btnOpen.IsEnabled = false;
            this.btnUnload.IsEnabled = false;
            this.btnSave.IsEnabled = false;
            this.btnCreatePrntFile.IsEnabled = false;
            this.btnSendPrntFile.IsEnabled = false;
        } // STLWriteButtonDisable()



        /// <summary>
        /// Draws the platform in the current GL context. First comes a grid of lines one UnitFactor
        /// apart at z 0.05, then the filled plate in m_platformColor at z 0, then a 2 pixel
        /// outline. Raising the grid above the plate keeps its lines from sitting inside the
        /// plate's surface.
        /// </summary>
        private void DrawPlatform()
        {
            this.gl.Color(0, 0.3f, 0.6f);

            // The bound adds 0.01 so a line exactly at the extent is still drawn despite float
            // rounding. For example, an extent of 5 with a step of 1 draws lines at 0 through 5,
            // six in all.
            for (float val = 0; val < platform.m_PlatformExtents[0] + 0.01f; val += 1f * platform.UnitFactor)
            {
                this.gl.Begin(OpenGL.GL_LINES);
                this.gl.Vertex(val, 0, 0.05f);
                this.gl.Vertex(val, platform.m_PlatformExtents[1], 0.05f);
                this.gl.End();
            }

            for (float val = 0; val < platform.m_PlatformExtents[1] + 0.01f; val += 1f * platform.UnitFactor)
            {
                this.gl.Begin(OpenGL.GL_LINES);
                this.gl.Vertex(0, val, 0.05f);
                this.gl.Vertex(platform.m_PlatformExtents[0], val, 0.05f);
                this.gl.End();
            }

            this.gl.Color(m_platformColor[0], m_platformColor[1], m_platformColor[2]);

            // Under OpenGL's default counter-clockwise front-face rule, the plate's vertex order
            // faces +Z. It therefore appears filled from above and only as an outline from below.
            this.gl.PolygonMode(OpenGL.GL_FRONT, OpenGL.GL_FILL);
            this.gl.PolygonMode(OpenGL.GL_BACK, OpenGL.GL_LINE);

            this.gl.Begin(OpenGL.GL_POLYGON);
            // The +Z normal gives the plate lighting that matches its upward face.
            this.gl.Normal(0, 0, 1);
            this.gl.Vertex(0, 0, 0);
            this.gl.Vertex(platform.m_PlatformExtents[0], 0, 0);
            this.gl.Vertex(platform.m_PlatformExtents[0], platform.m_PlatformExtents[1], 0);
            this.gl.Vertex(0, platform.m_PlatformExtents[1], 0);
            this.gl.End();

            this.gl.Color(0, 0, 0.8f);
            this.gl.LineWidth(2);

            this.gl.Begin(OpenGL.GL_LINE_LOOP);
            this.gl.Vertex(0, 0, 0);
            this.gl.Vertex(platform.m_PlatformExtents[0], 0, 0);
            this.gl.Vertex(platform.m_PlatformExtents[0], platform.m_PlatformExtents[1], 0);
            this.gl.Vertex(0, platform.m_PlatformExtents[1], 0);
            this.gl.End();
            // The line width goes back to 1 so the thick outline does not carry over into later
            // drawing.
            this.gl.LineWidth(1);

        } // DrawPlatform()


        /// <summary>
        /// Alt arrives as Key.System with the real key in SystemKey, so it is handled apart from
        /// the other keys, and only left Alt sets KeyState. Ctrl turns on translate hotkeys and
        /// Shift turns on rotate hotkeys.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Input.Key key;
            if (e.Key == System.Windows.Input.Key.System)
            {
                key = e.SystemKey;
                switch (key)
                {
                    case System.Windows.Input.Key.LeftAlt:
                        KeyState = System.Windows.Input.Key.LeftAlt;
                        break;
                    case System.Windows.Input.Key.RightAlt:
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    // While translate hotkeys are on, each arrow key moves every model on the
                    // platform, selected or not, by 0.1 in X or Y. A held key adds one step for
                    // each auto-repeated KeyDown.
                    case System.Windows.Input.Key.Up:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            foreach (Model model in platform.ModelList)
                            {
                                model.RelativeTranslate(0, 0.1f);
                            }
                        }
                        break;

                    case System.Windows.Input.Key.Down:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            foreach (Model model in platform.ModelList)
                            {
                                model.RelativeTranslate(0, -0.1f);
                            }
                        }
                        break;

                    case System.Windows.Input.Key.Left:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            foreach (Model model in platform.ModelList)
                            {
                                model.RelativeTranslate(-0.1f, 0);
                            }
                        }
                        break;

                    case System.Windows.Input.Key.Right:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            foreach (Model model in platform.ModelList)
                            {
                                model.RelativeTranslate(0.1f, 0);
                            }
                        }
                        break;

                    // Activate Hot Keys
                    case System.Windows.Input.Key.LeftCtrl:
                        // Only left Ctrl sets KeyState, which OnMouseLeftButtonDown needs for drag
                        // translation. Right Ctrl only enables the arrow-key moves.
                        this.KeyState = System.Windows.Input.Key.LeftCtrl;
                        HK_State = HotKeyState.HotKey_Translate;
                        break;
                    case System.Windows.Input.Key.RightCtrl:
                        HK_State = HotKeyState.HotKey_Translate;
                        break;
                    // Shift only sets the rotate state, and no key handled here acts on that
                    // state.
                    case System.Windows.Input.Key.LeftShift:
                        HK_State = HotKeyState.HotKey_Rotate;
                        break;
                    case System.Windows.Input.Key.RightShift:
                        HK_State = HotKeyState.HotKey_Rotate;
                        break;
                }
            }
        } // Window_KeyDown()



        /// <summary>
        /// Adds the model with the given ID to the current selection, or clears every selection
        /// when modelID is below 1. It then counts all selected models. If exactly one is counted,
        /// the orientation dialog and the Previous fields are loaded from targetModel; otherwise
        /// they get neutral values.
        /// </summary>
        public void SelectModel(int modelID)
        {
            Model targetModel;
            int selectedCount;

            targetModel = null;
            selectedCount = 0;

            if (modelID < 1)
            {
                foreach (Model model in platform.ModelList)
                {
                    model.Selected = false;
                }
            }
            else
            {
                foreach (Model model in platform.ModelList)
                {
                    if (modelID == model.ModelID)
                    {
                        model.Selected = true;
                        targetModel = model;
                        selectedCount++;
                    }
                    else
                    {
                        // if another model is selected, then the orientation/scale dlg should display
                        // neutral values
                        if (model.Selected)
                        {
                            selectedCount++;
                        }
                    } // if(modelID == ...
                } // foreach(Model...

                // Example: selecting model 3 while model 1 is already selected counts 2. The
                // dialog then shows zero angles and 100 percent rather than either model's values.
                if (selectedCount == 1)
                {
                    m_DLGOrientScale.AngleX = targetModel.RotateX;
                    m_DLGOrientScale.AngleY = targetModel.RotateY;
                    m_DLGOrientScale.AngleZ = targetModel.RotateZ;
                    // The dialog shows scale as a percentage, so a Scale of 1.5 appears as 150,
                    // and ApplySize divides by 100 again.
                    m_DLGOrientScale.Scale = targetModel.Scale * 100.0;
                    m_DLGOrientScale.TranslationX = targetModel.TranslateX;
                    m_DLGOrientScale.TranslationY = targetModel.TranslateY;

                    // The Previous fields match what the dialog now shows, so the Apply methods
                    // add only the changes the user makes from here on.
                    PreviousScale = targetModel.Scale;
                    PreviousTranslationX = targetModel.TranslateX;
                    PreviousTranslationY = targetModel.TranslateY;
                    PreviousRotationX = targetModel.RotateX;
                    PreviousRotationY = targetModel.RotateY;
                    PreviousRotationZ = targetModel.RotateZ;
                }
                else
                {
                    m_DLGOrientScale.AngleX = 0.0;
                    m_DLGOrientScale.AngleY = 0.0;
                    m_DLGOrientScale.AngleZ = 0.0;
                    m_DLGOrientScale.Scale = 100.0;
                    m_DLGOrientScale.TranslationX = 0.0;
                    m_DLGOrientScale.TranslationY = 0.0;

                    PreviousScale = 1.0f;
                    PreviousTranslationX = 0.0f;
                    PreviousTranslationY = 0.0f;
                    PreviousRotationX = 0.0f;
                    PreviousRotationY = 0.0f;
                    PreviousRotationZ = 0.0f;
                }
            } // if(modelID < 1)
        } // SelectModel()



        /// <summary>
        /// Steps the selection forward through ModelList. The first selected model found is
        /// deselected and the model after it is selected. If the last model was the selected one,
        /// nothing stays selected, and the next call selects the first model. With a single model,
        /// successive calls toggle its selection.
        /// </summary>
        public void SelectModel()
        {
            bool foundSelected;
            foundSelected = false;

            foreach(Model model in platform.ModelList)
            {
                if (platform.ModelList.Count == 1 && !model.Selected)
                {
                    model.Selected = true;
                    break;
                }
                else if (foundSelected)
                {
                    model.Selected = true;
                    break;
                }
                else if (model.Selected)
                {
                    model.Selected = false;
                    foundSelected = true;
                }
            }


            // This branch runs when no model was selected and selects the first one. The Count
            // check keeps an empty list from being indexed.
            if (!foundSelected && platform.ModelList.Count > 0)
            {
                Model model;
                model = (Model)platform.ModelList[0];
                model.Selected = true;
            }
        } // SelectModel()



        /// <summary>
        /// Saves the configuration, then closes each dialog whose reference is set, skipping null
        /// ones. The close is never cancelled here.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings changed outside Print Options (colours, creation file defaults) are kept.
            m_Config.Save();

            if (this.DLGDiscover != null)
            {
                DLGDiscover.Close();
            }

            if (this._DLGModelInfo != null)
            {
                _DLGModelInfo.Close();
            }

            if (this.m_DLGCubeFileInfo != null)
            {
                m_DLGCubeFileInfo.Close();
            }

            if (this.m_DLGColor != null)
            {
                m_DLGColor.Close();
            }


            if (this.m_DLGOptions != null)
            {
                m_DLGOptions.Close();
            }


            if (this.m_DLGOrientScale != null)
            {
                m_DLGOrientScale.Close();
            }

            if (this.m_DLGProgress != null)
            {
                m_DLGProgress.Close();
            }
        } // Window_Closing()


        /// <summary>
        /// This method determines the number of selected models.
        /// </summary>
        public int SelectedModels()
        {
            int selectedModels;

            selectedModels = 0;
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected)
                {
                    selectedModels++;
                }
            }

            return selectedModels;
        } // SelectedModels()



        /// <summary>
        /// Moves each selected model, or the only model when there is one, by (MovX, MovY). The
        /// stored TranslateX and TranslateY instead grow by the dialog's change since the last
        /// call. Example: with PreviousTranslationX at 2 and the dialog at 5, TranslateX grows by 3
        /// and PreviousTranslationX becomes 5, so a second call with the same dialog value adds 0.
        /// </summary>
        public void ApplyMove(double MovX, double MovY)
        {
            int index;

            index = 0;
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected || platform.ModelList.Count == 1)
                {
                    model.RelativeTranslate(MovX, MovY);
                    model.TranslateX += (float)m_DLGOrientScale.TranslationX - PreviousTranslationX;
                    model.TranslateY += (float)m_DLGOrientScale.TranslationY - PreviousTranslationY;
                }
                // The info dialog is refreshed for the model at its index whether or not that
                // model moved.
                if (_DLGModelInfo.ModelIdx == index)
                {
                    _DLGModelInfo.DisplayModelInfo(model);
                }
                index++;
            }
            // The Previous values are updated even when no model changed, such as when the list is
            // empty.
            PreviousTranslationX = (float)m_DLGOrientScale.TranslationX;
            PreviousTranslationY = (float)m_DLGOrientScale.TranslationY;
        } // ApplyMove()





        /// <summary>
        /// Rotates each affected model about the centre of its extents by the given degrees, with
        /// 1.0 for the last three arguments. Each stored angle grows by the dialog's change since
        /// the previous call; with PreviousRotationZ at 30 and the dialog at 45, RotateZ grows by
        /// 15.
        /// </summary>
        public void ApplyRotate(double RotXDegrees, double RotYDegrees, double RotZDegrees)
        {
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected || platform.ModelList.Count == 1)
                {
                    model.RotateAboutExtentsCenter(RotXDegrees, RotYDegrees, RotZDegrees, 1.0, 1.0, 1.0);
                    model.RotateX += (float)m_DLGOrientScale.AngleX - PreviousRotationX;
                    model.RotateY += (float)m_DLGOrientScale.AngleY - PreviousRotationY;
                    model.RotateZ += (float)m_DLGOrientScale.AngleZ - PreviousRotationZ;
                }
            }

            PreviousRotationX = (float)m_DLGOrientScale.AngleX;
            PreviousRotationY = (float)m_DLGOrientScale.AngleY;
            PreviousRotationZ = (float)m_DLGOrientScale.AngleZ;
        } // ApplyRotate()



        /// <summary>
        /// Scales each affected model by SF on all three axes. The stored Scale grows by the
        /// dialog's percentage change turned into a factor. Example: with PreviousScale at 1.0 and
        /// the dialog at 150, Scale grows by 0.5 and PreviousScale becomes 1.5.
        /// </summary>
        public void ApplySize(double SF)
        {
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected || platform.ModelList.Count == 1)
                {
                    model.XYZScaleParts(SF, SF, SF);
                    model.Scale += (float)m_DLGOrientScale.Scale / 100.0f - PreviousScale;
                }
            }

            PreviousScale = (float)m_DLGOrientScale.Scale / 100.0f;
        } // ApplySize()


        /// <summary>
        /// Recomputes each affected model's extents and moves it along Z so its lowest point sits
        /// 0.0001 above the platform. For example, a minimum Z of -2 moves the model up by 2.0001.
        /// The extents must be computed first because the offset reads MinExtents.
        /// </summary>
        public void UpdateExtents()
        {
            int index;

            index = 0;
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected || platform.ModelList.Count == 1)
                {
                    model.ComputeExtents();
                    model.RelativeTranslate(0.0, 0.0, -model.MinExtents[2] + 0.0001f);
                }
                if (_DLGModelInfo.ModelIdx == index)
                {
                    _DLGModelInfo.DisplayModelInfo(model);
                }
                index++;
            }
        } // UpdateExtents()


        /// <summary>
        /// Calls ResetMatrixList and clears ModifiedState for each affected model, then refreshes
        /// the info dialog at its index. The orientation dialog and the Previous fields are not
        /// changed here.
        /// </summary>
        public void ResetTransform()
        {
            int index;

            index = 0;
            foreach (Model model in platform.ModelList)
            {
                if (model.Selected || platform.ModelList.Count == 1)
                {
                    model.ResetMatrixList();
                    model.ModifiedState = false;
                }
                if (_DLGModelInfo.ModelIdx == index)
                {
                    _DLGModelInfo.DisplayModelInfo(model);
                }
                index++;
            }
        } // ResetTransform


        /// <summary>
        /// KeyState is cleared when any key is released, not only the modifier that set it. Each
        /// hotkey state, by contrast, ends only when a key of its own kind is released, so
        /// releasing Shift leaves translate mode on.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            KeyState = System.Windows.Input.Key.Clear;
            if (e.Key == System.Windows.Input.Key.System)
            {
                System.Windows.Input.Key key = e.SystemKey;
                switch (key)
                {
                    case System.Windows.Input.Key.LeftAlt:
                    case System.Windows.Input.Key.RightAlt:
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    case System.Windows.Input.Key.Left:
                    case System.Windows.Input.Key.Up:
                    case System.Windows.Input.Key.Right:
                    case System.Windows.Input.Key.Down:
                        break;
                    case System.Windows.Input.Key.LeftCtrl:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            HK_State = HotKeyState.HotKey_Inactive;
                        }
                        break;
                    case System.Windows.Input.Key.RightCtrl:
                        if (HK_State == HotKeyState.HotKey_Translate)
                        {
                            HK_State = HotKeyState.HotKey_Inactive;
                        }
                        break;
                    case System.Windows.Input.Key.LeftShift:
                        if (HK_State == HotKeyState.HotKey_Rotate)
                        {
                            HK_State = HotKeyState.HotKey_Inactive;
                        }
                        break;
                    case System.Windows.Input.Key.RightShift:
                        if (HK_State == HotKeyState.HotKey_Rotate)
                        {
                            HK_State = HotKeyState.HotKey_Inactive;
                        }
                        break;
                }
            }
        } // Window_KeyUp()

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        private void Window_LocationChanged(object sender, EventArgs e)
        {
            UpdateDlgPositions();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_LastLeft = Left;
            m_LastTop = Top;
        }

        public void SetWinBackgrndColor(System.Windows.Media.Color color)
        {
            this.MainBorder.Background = new System.Windows.Media.SolidColorBrush(color);
        }

        /// <summary>
        /// Converts the 0 to 255 channels into the 0 to 1 floats that ModelColor holds; R 128
        /// becomes about 0.502, and alpha is ignored. The NumbersList loop sits inside the model
        /// loop, so numbers are recoloured once per model, and not at all when ModelList is empty.
        /// </summary>
        public void SetModelColor(System.Windows.Media.Color color)
        {
            foreach (Model model in platform.ModelList)
            {
                model.ModelColor[0] = color.R / 255.0f;
                model.ModelColor[1] = color.G / 255.0f;
                model.ModelColor[2] = color.B / 255.0f;

               

                // Make sure the numbers are updated as well

                foreach (Model numModel in platform.NumbersList)
                {
                    numModel.ModelColor[0] = color.R / 255.0f;
                    numModel.ModelColor[1] = color.G / 255.0f;
                    numModel.ModelColor[2] = color.B / 255.0f;
                }

            }
        }

        private void btnCloseTop_Click(object sender, RoutedEventArgs e)
        {
            DLGMessageBox DlgMsgBox = new DLGMessageBox();
            MessageBoxResult result = DlgMsgBox._ShowDialog(this, "Are you sure you want to exit?");
            if (result == MessageBoxResult.Yes)
                this.Close();
        }

        private void btnMimimze_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// DragMove lets the custom title bar move the window. WPF requires the left button to be
        /// down when it is called, and this handler runs on a left press.
        /// </summary>
        private void BorderTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.Left = -7;
                this.Top = -7;

                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }

            UpdateDlgPositions();

        }

        /// <summary>
        /// Resizes the window from the grip while keeping the MinWidth to MinHeight aspect ratio.
        /// The dragged size is computed first, then the dimension that breaks the ratio is
        /// recalculated from the other, and finally both are clamped to the minimums.
        /// </summary>
        private void thbResizeGrip_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double maintainAspectRatio = this.MinWidth / this.MinHeight;

            // want to make sure the calculations aren't sensitive to the order of the
            // case below

            double newheight = this.Height;
            double newwidth = this.Width;
            
            newwidth += e.HorizontalChange;
            newheight += e.VerticalChange;

            // Example: with minimums of 800 by 600 (ratio 1.333), dragging a 1000 by 750 window by
            // +100 and +10 gives 1100 by 760. Since 1100 / 760 is about 1.447, above the ratio,
            // the height becomes 1100 / 1.333 = 825.
            if ((newwidth/newheight) > maintainAspectRatio)
            {
                newheight = newwidth / maintainAspectRatio;
            }
            else if ((newwidth/newheight) < maintainAspectRatio)
            {
                newwidth = maintainAspectRatio * newheight;
            }
            
             // Because the ratio already matches at this point, a width below MinWidth comes with
             // a height below MinHeight. Both clamps then apply together, giving exactly the
             // minimum size.
             if (newwidth < this.MinWidth)
            {
                newwidth = this.MinWidth;
            }

            if (newheight < this.MinHeight)
            {
                newheight = this.MinHeight;
            }
            
            this.Height = newheight;
            this.Width = newwidth;
            
            UpdateDlgPositions();

        }



    } // public partial class MainWindow
} // namespace Norvirex
