/*
 * Handles the main window's model work: loading STL files with unit checks, unloading models,
 * saving models as STL or creation files, switching between fixed camera views and starting print
 * file creation. Loading has two stages: ReadSTL parses the file on the calling thread, then
 * CompleteReadSTL runs on the UI thread to settle units, add the model to platform.ModelList,
 * place it and build its display list. Saving, verifying and printing run on m_BackgrndThread. The
 * save worker gets each file name by asking GetFileSaveName to run on the UI thread and then
 * polling the shared m_UICallback fields. platform.ModelList, m_CurrentModel, m_DLGProgress and
 * m_DLGOrientScale are shared across these paths.
 */
using System;
using System.Collections;
using System.Windows;

namespace Norvirex {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region STL functions

        /// <summary>
        /// Builds a Model from the configured color and layer thickness and parses the file. On a
        /// parse error it shows the message, restores the progress dialog and buttons, and returns
        /// without waiting. On success it passes the model to CompleteReadSTL and blocks on
        /// _autoResetEvent until that method calls Set on the UI thread.
        /// </summary>
        private void ReadSTL(string filename) {
            float [] color = new float[3];
            // Config color channels are 0 to 255 and become 0 to 1 floats. For example, a red of
            // 128 gives about 0.502.
            color[0] = m_Config.global.m_ModelColor.red / 255f;
            color[1] = m_Config.global.m_ModelColor.green / 255f;
            color[2] = m_Config.global.m_ModelColor.blue / 255f;

            // The last argument is one more than the combined count of NumbersList and ModelList.
            // For example, 2 entries and 3 models give 6.
            Model model = new Model(color, m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS,
                                         MODEL_TYPE.STL, (platform.NumbersList.Count + platform.ModelList.Count + 1));
            model.ModelName = filename;
            model.ModelWorkName = WorkFileName(filename);
            m_CurrentModel = model;

            m_CurrentModelName = model.ModelName;
            // Keeps only the text after the last backslash, so "C:\parts\gear.stl" becomes
            // "gear.stl". With no backslash, LastIndexOf returns -1 and the whole name is kept.
            m_CurrentModelName = m_CurrentModelName.Substring(m_CurrentModelName.LastIndexOf("\\") + 1);
            model.ModelNameOnly = m_CurrentModelName;

            // The model's ReadSTL returns "OK" on success. Any other string is shown to the user
            // as the error text.
            string readSTLerror = model.ReadSTL(model.ModelName);
            if (readSTLerror != "OK") { DisplayMessageBox("Failed reading model:\r\"" + m_CurrentModelName +
                        "\"\r" + "Error: " + readSTLerror); ClearProgress(); CloseProgressDlg(); EnblAllButtons(); return; }
            
            CompleteReadSTL(model, true);
            // From a worker thread this waits out the BeginInvoke round trip. On the UI thread
            // CompleteReadSTL runs inline and calls Set before this line, so WaitOne returns at
            // once.
            _autoResetEvent.WaitOne();
        }

        // *******************************************************
        //                CompleteReadSTL   
        //         Continue the process of reading STL file.
        // This function currently run in a second thread after the cursor is 
        //       changed to AppStarting.
        // *******************************************************
        private void CompleteReadSTL (Model model, bool checkUnits) {
            // BeginInvoke queues the same call with the same arguments and returns at once. The
            // only thing that makes the worker wait is the event in ReadSTL.
            if (!(this.Dispatcher.CheckAccess())) {
                // We are not running in the main window thread. 
                // Make the call again, but this time in the main window thread.
                DELEGATE_VoidModelComplete m = new DELEGATE_VoidModelComplete(CompleteReadSTL);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, m, model, checkUnits);
            }
            else {
                // We are running inthe main window thread.
                // Display modal dialog box to check the units of the file

                if (checkUnits)
                {
                    // Trim filename and extension
                    string mFileName = model.ModelName;
                    mFileName = mFileName.Substring(mFileName.LastIndexOf("\\") + 1);
                    // Drops the extension for the prompt text, so "gear.stl" becomes "gear".
                    mFileName = mFileName.Remove(mFileName.LastIndexOf('.'));

                    // With mm as the default, a model spanning less than 6 units on any axis is
                    // suspected of being in inches. For example, a 2 x 40 x 40 model has an X span
                    // of 2, so the user is asked. Any answer other than Yes scales the model by
                    // IN_MM and records that factor in unitScale.
                    if (m_Config.global.DefaultUnits == Units.MM)
                    {
                        // Default to MM units
                        model.ModelUnits = Units.MM;
                        if ((model.MaxExtents[0] - model.MinExtents[0] < 6f) || (model.MaxExtents[1] - model.MinExtents[1] < 6f) ||
                            (model.MaxExtents[2] - model.MinExtents[2] < 6f))
                        {
                            DLGMessageBox dlgMessageBox = new DLGMessageBox();
                            MessageBoxResult msgboxResult = dlgMessageBox._ShowDialog(this, "\"" + mFileName + "\"" + "\rIs this model in mm?", x: -7, y: -150);
                            if (msgboxResult != MessageBoxResult.Yes)
                            {
                                // This model is originally in inches.
                                model.unitScale = model.IN_MM;
                                model.XYZScaleParts(model.IN_MM, model.IN_MM, model.IN_MM);
                                // Change all the STL triangles in the model
                                // If this is the last model we will also redisplay
                                UpdateModelTriangles(model);
                            }
                        }
                    }
                    else
                    {
                        // Default to INCH units
                        model.ModelUnits = Units.Inch;
                        // With inches as the default, a span over 6 on any axis suspects mm. For
                        // example, 50 x 10 x 10 triggers the question, and a non-Yes answer scales
                        // by 1/IN_MM. A span of exactly 6 triggers neither check.
                        if ((model.MaxExtents[0] - model.MinExtents[0] > 6f) || (model.MaxExtents[1] - model.MinExtents[1] > 6f) ||
                            (model.MaxExtents[2] - model.MinExtents[2] > 6f)) {
                     
                            DLGMessageBox dlgMessageBox = new DLGMessageBox();
                            MessageBoxResult msgboxResult = dlgMessageBox._ShowDialog(this, "\"" + mFileName + "\"" + "\rIs this model in inches?");
                            if (msgboxResult != MessageBoxResult.Yes) {
                                // This model is originally in mm.
                                model.unitScale = 1f / model.IN_MM;
                                model.XYZScaleParts(1f / model.IN_MM, 1f / model.IN_MM, 1f / model.IN_MM);
                                // Change all the STL triangles in the model
                                // If this is the last model we will also redisplay
                                UpdateModelTriangles(model);
                            }
                        }
                    }
                }
               else if (model.ModelUnits != m_Config.global.DefaultUnits) {

                    // Without a prompt, conversion happens only when the model's stored units
                    // differ from the default. An mm model under an inch default is scaled by
                    // 1/IN_MM. An inch model under an mm default is scaled by IN_MM.
                    if (model.ModelUnits == Units.MM) {
                        model.unitScale = 1f / model.IN_MM;
                        model.XYZScaleParts(1f / model.IN_MM, 1f / model.IN_MM, 1f / model.IN_MM);
                        // Change all the STL triangles in the model
                        // If this is the last model we will also redisplay
                        UpdateModelTriangles(model);
                    }
                    else {
                        model.unitScale = model.IN_MM;
                        model.XYZScaleParts(model.IN_MM, model.IN_MM, model.IN_MM);
                        // Change all the STL triangles in the model
                        // If this is the last model we will also redisplay
                        UpdateModelTriangles(model);
                    }
                }

                // Add Model to the cube platform 
                platform.ModelList.Add(model);

                // Adjust Model if the model has been previously scaled or rotated
                // before it was loaded into a drm file. The info for these are stored
                // in the unused Translation variables
                if (model.Scale != 1f) {
                    // A stored scale is applied to the triangles once and then reset to 1, so the
                    // same factor is not applied again on a later pass.
                    model.XYZScaleParts(model.Scale, model.Scale, model.Scale);
                    UpdateModelTriangles(model);
                    model.Scale = 1f;
                }
                // Stored rotations are applied about the extents center, written into the
                // triangles, then zeroed, just as the scale is.
                if ((model.RotateX != 0f) || (model.RotateY != 0f) || (model.RotateZ != 0f)) {
                    model.RotateAboutExtentsCenter(model.RotateX, model.RotateY, model.RotateZ, 1, 1, 1);
                    UpdateModelTriangles(model);
                    model.RotateX = 0f;
                    model.RotateY = 0f;
                    model.RotateZ = 0f;
                }

                // Spacing from the print mode is multiplied by platform.IN_MM when the default
                // units are mm, and by 1 otherwise.
                float unitscale = 1;
                if (m_Config.global.DefaultUnits == Units.MM) unitscale = platform.IN_MM;
               
                autoPartPlacement(m_Config.CurrentPrintMode.CUBE_AUTO_PLACE_XSPACING * unitscale,
                    m_Config.CurrentPrintMode.CUBE_AUTO_PLACE_YSPACING * unitscale);
                // Triangles are refreshed after placement and before the display list is built
                // from them.
                UpdateModelTriangles(model);

                // Create new display list entry
                CreateDisplayList(model);

                // Clear Progress message
                ClearProgress();
                // Close the progress box
                CloseProgressDlg();
                // Enable all the buttons
                EnblAllButtons();
                // Releases the WaitOne in ReadSTL. It is reached only on the UI-thread branch,
                // after the progress dialog is closed and the buttons are enabled.
                _autoResetEvent.Set();
            }
        }

        #endregion // End STL functions

        #region Verify Button functions

        // ***************************************************************
        //                 Verify and Fix Methods   
        // ***************************************************************
        private void btnFix_Click(object sender, RoutedEventArgs e) {
            // Replaces any open progress dialog with a new one owned by this window and clears the
            // abort flags. Verify then runs on the background thread, so this handler returns
            // immediately.
            OnFixButtonEnbl();
            CloseProgressDlg();
            // Show the progress bar
            m_DLGProgress = new DLGProgress();
            m_DLGProgress.Owner = this;
            m_DLGProgress.Show();
            ClearProgress();

            // Clear abort flags
            verifyAbort(0);
            
            // Launch the verify thread
            m_BackgrndThread.Launch(new DELEGATE_VoidVoid(Verify), "Verify");
        }
        #endregion // End Verify Button functions

        #region Orient and Scale button functions

        // ***************************************************************
        //                 Orient and Scale Button Methods   
        // ***************************************************************
        private void btnOrientScale_Click(object sender, RoutedEventArgs e) {
            m_DLGOrientScale._Show(this);
        }

        /// <summary>
        /// Returns true when a cube was loaded, when no models are loaded, or when the user
        /// confirms unloading. It returns false only if the user declines, and then leaves the
        /// models in place.
        /// </summary>
        public bool UnloadAllModels() {
            bool IsChanged = false;
            if (CubeLoaded) {
                // Selected a new cube to view
                IsChanged = true;
                // Clearing a loaded cube leaves platform.ModelList untouched.
                CubeLoaded = false;
                CubeFileName = "";
                EnblAllButtons();
            }
            else if (platform.ModelList.Count > 0) {
                DLGMessageBox dlgMessageBox = new DLGMessageBox();
                MessageBoxResult msgboxResult = dlgMessageBox._ShowDialog(this, "Units have changed.\r" +
                                                "All models will be unloaded.");
                // On Yes it clears the models, the orient/scale dialog, the previous-transform
                // values and the DRM key values together.
                if (msgboxResult == MessageBoxResult.Yes) {
                    // Unload all the models
                    platform.ModelList.Clear();
                    m_DLGOrientScale.Clear();
                    IsChanged = true;
                    ResetPreviousOrientScale(); // Reset user scaling variables
                    listDRMKeyValues.Clear();
                }
            }
            else {
                IsChanged = true;
            }
            return IsChanged;
        }
        #endregion // End Orient and Scale button functions

        #region Unload Button functions
        /// <summary>
        /// Clears the cube info display, then either drops a loaded cube or removes models. If any
        /// models are selected, only those are offered for removal. If none are, all models are
        /// offered in one question. Afterwards the orient/scale dialog is resynced to the remaining
        /// selection.
        /// </summary>
        private void btnUnload_Click(object sender, RoutedEventArgs e) {

            m_DLGCubeFileInfo.ClearInfoDisplay();

            // When a cube is loaded, only the cube state is cleared and the models are not
            // considered.
            if (CubeLoaded) {
                // Selected a new cube to view
                CubeLoaded = false;
                CubeFileName = "";
                EnblAllButtons();
                return;
            }

            // Otherwise unload the slected models
            if (platform.ModelList.Count == 0) return;

            if (SelectedModels() > 0) {
                // The loop walks backward so that RemoveAt(i) shifts only entries that have
                // already been visited.
                for (int i = (platform.ModelList.Count - 1); i >= 0; --i) {
                    Model model = (Model) platform.ModelList[i];
                    if (model.Selected == true) {
                        // Trim filename and extension.
                        string mFileName = model.ModelName;
                        mFileName = mFileName.Substring(mFileName.LastIndexOf("\\") + 1);
                        mFileName = mFileName.Remove(mFileName.LastIndexOf('.'));

                        string messageBoxText = "Unload " + mFileName + "\nAre you certain?";
                        DLGMessageBox dlgMessageBox = new DLGMessageBox();
                        // Each selected model gets its own question. Answering No keeps that model
                        // and moves on to the next.
                        MessageBoxResult result = dlgMessageBox._ShowDialog(this, messageBoxText);
                        if (result == MessageBoxResult.Yes) {
                            if (model.Selected == true) {
                                platform.ModelList.RemoveAt(i);
                            }
                            m_DLGOrientScale.Clear();
                        }
                    }
                }
            }
            else {
                DLGMessageBox dlgMessageBox = new DLGMessageBox();
                // With nothing selected, the choice is all or none.
                MessageBoxResult result = dlgMessageBox._ShowDialog(this, "Unload all models\nAre you certain?");
                if (result == MessageBoxResult.Yes) {
                    platform.ModelList.Clear();
                    m_DLGOrientScale.Clear();
                }
            }

            // SelectedModels is counted again after removal. With no selection left, the saved
            // previous transform is reset.
            if (SelectedModels() == 0) {
                ResetPreviousOrientScale(); // Reset user scaling variables
            }
            else if (SelectedModels() == 1) {
                // Set Orient and Scale dialog box by Selected Model
                foreach (Model model in platform.ModelList) {
                    // With exactly one selected model, its transform is copied into the dialog and
                    // the Previous fields.
                    if (model.Selected == true) {
                        m_DLGOrientScale.AngleX = model.RotateX;
                        m_DLGOrientScale.AngleY = model.RotateY;
                        m_DLGOrientScale.AngleZ = model.RotateZ;
                        // The stored scale factor becomes a percentage, so 1.25 shows as 125.
                        m_DLGOrientScale.Scale = (double)(model.Scale) * 100; // Scale factor to percentage
                        m_DLGOrientScale.TranslationX = model.TranslateX;
                        m_DLGOrientScale.TranslationY = model.TranslateY;

                        PreviousScale = model.Scale;
                        PreviousTranslationX = model.TranslateX; PreviousTranslationY = model.TranslateY;
                        PreviousRotationX = model.RotateX; PreviousRotationY = model.RotateY; PreviousRotationZ = model.RotateZ;
                    }
                }
            }
            // DRM key values are cleared only once no models remain.
            if (platform.ModelList.Count == 0) {
                listDRMKeyValues.Clear();
            }
        }
        #endregion // End Unload Button functions

        #region Save STL file functions

        // ***************************************************************
        //                 Save STL file Methods   
        // ***************************************************************
        private void btnSave_Click(object sender, RoutedEventArgs e) {
            // Disables the write button, sets the progress mode and opens a new progress dialog.
            // WriteSTL then runs on the background thread.
            STLWriteButtonDisable();
            m_Progress = PROGRESS.WriteSTL;
            CloseProgressDlg();
            // Show the progress bar
            m_DLGProgress = new DLGProgress(true);
            m_DLGProgress.Owner = this;
            m_DLGProgress.Show();
            ClearProgress();

            // Launch the Write STL thread
            m_BackgrndThread.Launch(new DELEGATE_VoidVoid(WriteSTL), "WriteSTL");
        }

        /// <summary>
        /// Runs on the background thread. For each STL-type model it hides the progress dialog,
        /// asks the UI thread for a file name and waits for the answer. It then writes a creation
        /// file, writes an STL, or refuses because of DRM. Models of other types are skipped.
        /// </summary>
        private void WriteSTL() {
            foreach (Model model in platform.ModelList) {
                if (model.ModelType == MODEL_TYPE.STL) {
                    HideProgressDlg();
                    ClearProgress();

                    // Ask for the file name in the main window thread and wait for the answer.
                    m_CurrentModel = model;
                    m_CurrentModelName = model.ModelName;
                    m_CurrentModelName = m_CurrentModelName.Substring(m_CurrentModelName.LastIndexOf("\\") + 1);

                    // The status is reset before each request, so the loop below waits for this
                    // model's answer and not the previous one.
                    m_UICallback_FileDlgStatus = null;
                    GetFileSaveName(m_CurrentModelName);
                    
                    // GetFileSaveName returns as soon as the dialog is queued, so the worker polls
                    // every 500 ms until the UI thread stores a status.
                    while (m_UICallback_FileDlgStatus == null) {
                        System.Threading.Thread.Sleep(500);
                      }
                    ShowProgressDlg();

                    // A cancelled dialog leaves the status false, and the model is skipped.
                    if ((m_UICallback_FileDlgStatus != null) && (m_UICallback_FileDlgStatus == true)) {
                        string result;
                        string extension = System.IO.Path.GetExtension(m_UICallback_STLFileName);
                        // A ".creation" name matches in any letter case. A nonzero return from
                        // WriteCreation means failure. The break ends the loop, so no later model
                        // is asked for a name.
                        if (string.Compare(extension, ".creation", true) == 0) {
                            m_Progress = PROGRESS.WriteCreation;
                            m_CurrentModelName = m_UICallback_STLFileName;
                            if (WriteCreation(m_UICallback_STLFileName) != 0)
                                DisplayMessageBox("Failed saving creation file:\r\"" + System.IO.Path.GetFileName(m_CurrentModelName) + "\"");
                            break;
                        }
                        else if ((model.CreationFile == false) && (model.GetDRMCount() == 0)) {
                            result = model.WriteSTL(m_UICallback_STLFileName);
                            if (result != "OK") { DisplayMessageBox("Failed saving model:\r\"" + m_CurrentModelName +
                                                                    "\"\rError: " + result); }
                        }
                        else {
                            DisplayMessageBox("DRM protection, stl file cannot be saved");
                        }
                    }
                }
            }
            // Runs after the loop ends, whether by finishing, by the creation-file break, or with
            // nothing saved.
            ClearProgress();
            CloseProgressDlg();
            EnblAllButtons();
        }


        #endregion // End Save STL file functions

        // *************************************************************
        //                 Other Button Methods   
        // *************************************************************
        #region 

        private void UpdateModelTriangles(Model model) {
            // Update the triangles in the model.
            model.ApplyModelMatrix();
            // ApplyModelMatrix runs before ResetMatrixList. A selected model also clears the
            // orient/scale dialog, since its values no longer match the triangles.
            model.ResetMatrixList();
            // Since no matter how model selected, need update orient and scale dialog box
            if (model.Selected == true) ClearOrientScaleDlg();
        }

        // Get the name of the file to save the STL.
        // This method is invoked when a background thread needs to
        // open a dialog box.
        private void GetFileSaveName(String DefaultFileName) {
            // BeginInvoke is asynchronous, so a background caller returns before the dialog
            // appears. It learns the result only through m_UICallback_FileDlgStatus.
            if (!(this.Dispatcher.CheckAccess())) {
                // We are not running in the main window thread. 
                // Make the call again, but this time in the main window thread.
                DELEGATE_VoidString m = new DELEGATE_VoidString(GetFileSaveName);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, m, DefaultFileName);
            }
            else {
                // We are running inthe main window thead.
                // Open the dialog box.
                m_UICallback_FileDlgStatus = null;
                // Reset here so that a cancelled dialog leaves an empty name.
                m_UICallback_STLFileName = "";

                // The filter offers STL and creation files. The extension the user chooses decides
                // which writer WriteSTL uses.
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = DefaultFileName;
                dlg.DefaultExt = ".stl";
                dlg.Filter = "STL File (.stl)|*.stl|Creation Files (*.creation)|*.creation";
                // The name is stored before the status, because the save thread reads the name as
                // soon as the status is set.
                Nullable<bool> status = dlg.ShowDialog();
                // A null or false status leaves the name empty.
                if ((status != null) && (status == true))
                {
                    m_UICallback_STLFileName = dlg.FileName;
                }
                m_UICallback_FileDlgStatus = status;
            }
        }

        #endregion // End Other Button Methods
        #region Top(T),Left(L),Right(R),Bottom(B), Back(Bk), and Iso(Iso) Button Methods
        /// <summary>
        /// The top view is the reset view with no rotation. Every view rebuilds from
        /// ClearFreeViewMatrix, so any earlier free rotation is discarded.
        /// </summary>
        private void topView() {
            ClearFreeViewMatrix();
            AdjustView();
            AdjustLightPos();
        }
        private void btnT_Click(object sender, RoutedEventArgs e) {
            // Each button records CurrentView before building the matching view.
            CurrentView = View.TopView;
            topView();
        }
        //******************************************
        private void bottomView() {
            ClearFreeViewMatrix();
            // The bottom view differs from the top only by one InvGlRotate call of 180 with
            // arguments 1, 0, 0.
            InvGlRotate(180, 1, 0, 0);

            AdjustView();
            AdjustLightPos();
        }

        private void btnB_Click(object sender, RoutedEventArgs e) {
            CurrentView = View.BottomView;
            bottomView();
        }
        //*****************************************************

        private void leftView() {
            ClearFreeViewMatrix();
            // The left, right, back and front views all start with the same -90 call on 1, 0, 0.
            // They differ in the second call on 0, 0, 1: 90 for left, -90 for right, 180 for back,
            // and none for front.
            InvGlRotate(-90, 1, 0, 0);
            InvGlRotate(90, 0, 0, 1);
            AdjustView();
            AdjustLightPos();
        }

        private void btnL_Click(object sender, RoutedEventArgs e) {
            CurrentView = View.LeftView;
            leftView();
        }

        //*******************************************************

        private void rightView() {
            ClearFreeViewMatrix();
            InvGlRotate(-90, 1, 0, 0);
            InvGlRotate(-90, 0, 0, 1);
            AdjustView();
            AdjustLightPos();
        }

        private void btnR_Click(object sender, RoutedEventArgs e) {
            CurrentView = View.RightView;
            rightView();
        }

        //*****************************************************
        public void ResetISOView() {
            // Public entry point that sets and builds the isometric view.
            CurrentView = View.IsometricView;
            isoView();
        }

        private void isoView() {
            ClearFreeViewMatrix();
            // The isometric view uses -60 on 1, 0, 0 followed by 45 on 0, 0, 1.
            InvGlRotate(-60, 1, 0, 0);
            InvGlRotate(45, 0, 0, 1);
            AdjustView();
            AdjustLightPos();
        }
        //********************************************************
        private void backView() {
            ClearFreeViewMatrix();
            InvGlRotate(-90, 1, 0, 0);
            InvGlRotate(180, 0, 0, 1);
            AdjustView();
            AdjustLightPos();
        }

        private void btnBk_Click(object sender, RoutedEventArgs e) {
            CurrentView = View.BackView;
            backView();
        }

        //********************************************************
        private void frontView() {
            ClearFreeViewMatrix();
            InvGlRotate(-90, 1, 0, 0);
            AdjustView();
            AdjustLightPos();
        }
        private void btnF_Click(object sender, RoutedEventArgs e) {
            CurrentView = View.FrontView;
            frontView();
        }
        #endregion // End view button functions

        #region Create Print File functions
        // ***************************************************************
        //                 Print File Method   
        // ***************************************************************
        private void btnCreatePrntFile_Click(object sender, RoutedEventArgs e) {

            // Get the output file name and location
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            bool? result;
            bool gotAbsFileDirectory = false;
            bool gotPlaFileDirectory = false;
            bool doConvertAbs = false;
            bool doConvertPla = false;

            // PLA asks only for a PLA file name and ABS only for an ABS one. Any other material
            // asks for both, PLA first.
            if (m_Config.global.Material == MATERIAL.PLA) {
                doConvertPla = true;
            }
            else if (m_Config.global.Material == MATERIAL.ABS) {
                doConvertAbs = true;
            }
            else {
                doConvertAbs = true;
                doConvertPla = true;
            }
            // The material is read first, but with no models the handler returns before any
            // dialog.
            if (platform.ModelList.Count < 1) {
                return;
            }

            // Go through Model list to get the output file name.  
            String outName; //File name user enters
            ArrayList outNames = new ArrayList();
            if (doConvertPla) {
                // Default file name includes .pla
                Model modelPla = (Model)platform.ModelList[0];
                // The default name comes from the first model. For example, "C:\m\gear.stl"
                // becomes "gearPLA.cube".
                outName = modelPla.ModelName;
                outName = outName.Substring(outName.LastIndexOf("\\") + 1);
                outName = outName.Remove(outName.LastIndexOf('.')) + "PLA.cube" ;
                dlg.FileName = outName;
                dlg.DefaultExt = ".stl";
                dlg.Filter = "Cube File (.cube)|*.cube";
                // Cancelling a dialog adds no name for that material. The same dialog object is
                // reused for the ABS question.
                result = dlg.ShowDialog();
                if (result == true) {
                    outName = dlg.FileName;
                }
                if (result == true) {
                    outNames.Add(outName);
                    gotPlaFileDirectory = true;
                }
            }
            if (doConvertAbs) {
                // Default file name includes .abs
                Model modelAbs = (Model)platform.ModelList[0];
                outName = modelAbs.ModelName;
                outName = outName.Substring(outName.LastIndexOf("\\") + 1);
                // Same derivation with the ABS suffix, so "gear.stl" becomes "gearABS.cube".
                outName = outName.Remove(outName.LastIndexOf('.')) + "ABS.cube";
                dlg.FileName = outName;
                dlg.DefaultExt = ".stl";
                dlg.Filter = "Cube File (.cube)|*.cube";
                result = dlg.ShowDialog();
                if (result == true) {
                    outName = dlg.FileName;
                }
                if (result == true) {
                    outNames.Add(outName);
                    gotAbsFileDirectory = true;
                }
            }

            // Printing goes ahead if at least one name was chosen. outNames holds the PLA name
            // before the ABS name when both exist.
            if (gotAbsFileDirectory || gotPlaFileDirectory) {
                // Logic to check model dimensions against platform dimensions.
                int printFailed = 0;


                // Only STL-type models are range checked. The first one that fails stops the
                // checks and blocks printing.
                foreach (Model model in platform.ModelList) {
                    if (model.ModelType == MODEL_TYPE.STL) {
                        printFailed = RangeCheckModeltoPlatform(model);
                        if (printFailed != 0) break;
                    }
                }
                // Any open progress dialog is closed, even when a range check failed.
                CloseProgressDlg();
                if (printFailed == 0) {
                    // Show the progress bar
                    m_DLGProgress = new DLGProgress();
                    m_DLGProgress.Owner = this;
                    m_DLGProgress.Show();
                    ClearProgress();

                    // All abort flags are cleared before PrintModels starts on the worker with the
                    // chosen names.
                    zsliceAbortAPI(0);
                    AbortCtl2odf(false);
                    AbortGenDefaults(false);
                    abortPrint = false;
                    m_BackgrndThread.Launch(new DELEGATE_VoidStringArray(
                                                PrintModels), outNames, "PrintModels");
                }
            }
        }

        /// <summary>
        /// Returns 1 after telling the user why the model cannot print, and 0 when the platform
        /// check passes.
        /// </summary>
        private int RangeCheckModeltoPlatform(Model model) {
            float compScaleFactor = 0.5f;
            String modelName;
            int rangeCheckResult;
            int printfailed = 0;
            // compScaleFactor starts at 0.5 and is passed by ref, so the check can replace it. A
            // result of 0 means the model fits.
            rangeCheckResult = model.RangeChecktoPlatform(platform.m_PlatformExtents, ref compScaleFactor);
            if (rangeCheckResult > 0) {
                modelName = model.ModelName;
                modelName = modelName.Substring(modelName.LastIndexOf("\\") + 1);
                modelName = modelName.Remove(modelName.LastIndexOf('.'));
                // Names longer than 40 characters keep their first 39 and gain "...". For example,
                // a 50-character name shows as 42 characters.
                if (modelName.Length > 40) {
                    modelName = modelName.Substring(0, (40 - 1)) + "...";
                }
                DLGMessageBox dlgMessageBox = new DLGMessageBox(MessageBoxButton.OK);
                // A result of 2 reports the model as too large and shows the fitting scale to two
                // decimals, so 0.5 shows as "0.50". Any other positive result reports it as
                // outside the platform extents.
                if (rangeCheckResult == 2) {
                    dlgMessageBox._ShowDialog(this, "\"" + modelName + "\"" + "\r is larger than the platform.\r" +
                                                    "The scale factor for fitting the model is " + compScaleFactor.ToString("F2") +
                                                    "\rMust scale model before printing.", 12);
                }
                else {
                    dlgMessageBox._ShowDialog(this, "\"" + modelName + "\"" + "\r is not within the platform extents.\r" +
                                                    "Must translate model before printing.", 12);
                }
                printfailed = 1;
            }

            return printfailed;
        }
        /// <summary>
        /// Runs only when NorvirexCleanUp is set. Each file has its own try, so one failed delete
        /// does not stop the rest. Only IOException is caught, and empty names are skipped.
        /// </summary>
        void CleanUpPrint() {

	        if (m_Config.global.NorvirexCleanUp) {
			        // Delete intermediate files, .stl, .msg, .sli,.crg

		        foreach (Model model in platform.ModelList) {
			        if (model.ModelWorkName != "") {
				        // FileInfo.Delete does nothing when the file is missing, so a file that is
				        // already gone produces no message.
				        System.IO.FileInfo workFile = new System.IO.FileInfo(model.ModelWorkName);
				        try {
					        workFile.Delete();
				        }
				        catch(System.IO.IOException e) {
					        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
				        }
			        }
			        if (model.sliMessageFileName != "") {
				        System.IO.FileInfo messageFile = new System.IO.FileInfo(model.sliMessageFileName);
				        try {
					        messageFile.Delete();
				        }
				        catch(System.IO.IOException e) {
					        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
				        }
			        }
			        if (model.sliFileName != "") {
				        System.IO.FileInfo sliceFile = new System.IO.FileInfo(model.sliFileName);
				        try {
					        sliceFile.Delete();
				        }
				        catch(System.IO.IOException e) {
					        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
				        }
			        }
			        if (model.crgFileName != "") {
				        System.IO.FileInfo crgFile = new System.IO.FileInfo(model.crgFileName);
				        try {
					        crgFile.Delete();
				        }
				        catch(System.IO.IOException e) {
					        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
				        }
			        }
			        // For support models, the model's own file is deleted too. Plain STL models
			        // keep their source file.
			        if (model.ModelType == MODEL_TYPE.STL_SUPPORTS) {
				        System.IO.FileInfo supportSTLFile = new System.IO.FileInfo(model.ModelName);
				        try {
					        supportSTLFile.Delete();
				        }
				        catch(System.IO.IOException e) {
					        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
				        }
			        }

		        }
	        }
        }
        #endregion // End Create Print File function
    }
}
