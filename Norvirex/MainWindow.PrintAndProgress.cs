/*
 * Turns the models on the platform into printer build files and keeps a progress dialog on the UI
 * thread up to date while that work runs. PrintModels makes one pass per requested output file.
 * Each pass picks CurrentPrintMode from printer model, fill and material, then makes support
 * models through _ctl2odf followed by _GenerateDefaults and adds them to platform.ModelList. It
 * then slices every listed model with zsliceAPI, pushes the profile settings into the native build
 * step, calls CreateCubeFile and removes the support models again. Progress is shared through
 * m_Progress, m_CurrentModelName and m_CurrentModel: a timer tick calls UpdateProgress, and the
 * dialog helpers pass their work to the dispatcher with BeginInvoke. AbortBackgroundThread sets
 * abortPrint, which PrintModels checks between steps, and signals each native stage before
 * aborting the thread.
 */
using System;
using System.IO;

namespace Norvirex {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        //============================================================/
        // Print the Models
        //============================================================
        private void PrintModels(System.Collections.ArrayList cubeFileNames)
        {
            // Gets one build-time line per output file that finished with no abort and no support
            // error. All the lines are shown together in a single message box after the loop.
            System.Collections.ArrayList printResults = new System.Collections.ArrayList();
            // One-based index of the output file being built. Under PLAABS it picks PLA for file 1
            // and ABS for later files, and comparing it with cubeFileNames.Count finds the last
            // file. For example, with two names the second pass sees 2 == Count, so cleanup runs
            // and the dialog closes. It is incremented only after those checks.
            int printedModels = 1;
            // Each name is built from the same platform.ModelList, so supports made in one pass
            // must be removed before the next pass makes its own.
            foreach (String cubeFilename in cubeFileNames)
            {
                // select the current print configuration
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    // The CUBE2 tests are independent ifs, and at most one material/fill pair can
                    // match. If none matches, for example with a fill outside these three,
                    // CurrentPrintMode keeps whatever value it already had.
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS.Hollow;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS.Strong;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS.Solid;
                    }

                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.PLA)
                    {
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.PLA)
                    {
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.PLA)
                    {
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                    }

                    // Mixed material alternates by output file rather than by model. With three
                    // file names the profiles are PLA, ABS, ABS.
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.PLAABS)
                    {
                        if (printedModels == 1)
                            m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                        else
                            m_Config.CurrentPrintMode = m_Config.ABS.Hollow;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.PLAABS)
                    {
                        if (printedModels == 1)
                            m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                        else
                            m_Config.CurrentPrintMode = m_Config.ABS.Strong;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.PLAABS)
                    {
                        if (printedModels == 1)
                            m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                        else
                            m_Config.CurrentPrintMode = m_Config.ABS.Solid;
                    }
                }
                else
                {
                    // Any other printer model only has ABS_CUBE profiles, so PLA or PLAABS chosen
                    // here leaves CurrentPrintMode as it was.
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Hollow;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiHollow && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                    }
                    if (m_Config.global.PrintFill == PRINTFILL.SemiSolid && m_Config.global.Material == MATERIAL.ABS)
                    {
                        m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Solid;
                    }
                }

                // Support models are collected here and joined to platform.ModelList only after
                // the loop below ends. Adding them while that foreach runs would change the
                // ArrayList during enumeration, and the enumerator would throw
                // InvalidOperationException.
                System.Collections.ArrayList supportList = new System.Collections.ArrayList();	// list of support names

                // Set to 1 when either native support step fails for any model. For this output
                // file it then skips adding supports, slicing and building, but the outer loop
                // still moves on to the next name.
                int supportError = 0;
                // Later steps read the shared CubeFileName: the build call, the progress label
                // and, after printing, the send dialog's default name.
                CubeFileName = cubeFilename;
                bool ctl2odfResult = true;
                bool generateDefaultsResult = true;

                //--------------------------------------
                // Create the support structures
                m_Progress = PROGRESS.SupportGeneration;
                ctl2odfResult = generateDefaultsResult = false;
                foreach (Model model in platform.ModelList)
                {
                    // If this is an STL file, we need to rewrite out the scaled version.
                    // This is kind of inefficient because we're re-writing the STL files
                    // potentially once per material/fill combo.
                    if (model.ModelType == MODEL_TYPE.STL)
                    {
                        // Scaling is applied only when some shrink factor differs from 1. For
                        // example, factors of 1.0, 1.0 and 1.005 still scale the model because Z
                        // differs. WriteSTL then writes the geometry as it stands, scaled or not.
                        if (m_Config.CurrentPrintMode.ShrinkFactorX != 1.0 ||
                            m_Config.CurrentPrintMode.ShrinkFactorY != 1.0 ||
                            m_Config.CurrentPrintMode.ShrinkFactorZ != 1.0)
                        model.XYZScaleParts(m_Config.CurrentPrintMode.ShrinkFactorX,
                               m_Config.CurrentPrintMode.ShrinkFactorY,
                               m_Config.CurrentPrintMode.ShrinkFactorZ);
                        WriteSTL(model);
                        // remove the scaling matrix again to allow a correct multiple print
                        model.RemoveMatrixTail();
                    }

                    // Layer thickness is set before the skip test below. That test skips support
                    // work in two cases. In the first, the model overrides configuration and has
                    // CreateSupports off. In the second, it does not override, and either it is a
                    // creation file with its own CreateSupports off or it is any other file while
                    // the global CreateSupports is off.
                    model.LayerThickness = m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS;

                    // if there's no CTL file, no sense in trying to make supports
                    if ((model.OverrideConfigurationParams == true && model.CreateSupports == false) ||
                        (model.OverrideConfigurationParams == false &&
                         ((model.CreationFile == true && model.CreateSupports == false) ||
                          (model.CreationFile == false && m_Config.global.CreateSupports == false))))
                        continue;

                    // Breaking here leaves only the support loop. The slicing, build and results
                    // steps later in this pass each check abortPrint again.
                    if (abortPrint == true)
                        break;	// see if we were interrupted


                    // We only want to parse existing supports if this is a creation
                    // file AND we don't ask it to re-generate new...
                    if (model.ModelType != MODEL_TYPE.STL_SUPPORTS)
                    {
                        // ClearProgress empties m_CurrentModelName and the stage counters, so the
                        // name has to be set after this call. The SupportGeneration bar then
                        // restarts from 0 for this model.
                        ClearProgress();
                        m_CurrentModelName = model.ModelName;
                        // Strips the folder and the extension, for example "C:\parts\gear.stl"
                        // becomes "gear". A name with no '.' is kept whole.
                        m_CurrentModelName = m_CurrentModelName.Substring(m_CurrentModelName.LastIndexOf("\\") + 1);
                        if (m_CurrentModelName.LastIndexOf('.') >= 0)
                            m_CurrentModelName = m_CurrentModelName.Remove(m_CurrentModelName.LastIndexOf('.'));

                        // _GenerateDefaults reads model.ODFFileName, so it runs only when _ctl2odf
                        // returned 0 (true).
                        ctl2odfResult = _ctl2odf(model);

                        if (ctl2odfResult == true)
                        {
                            generateDefaultsResult = _GenerateDefaults(model);

                            if (generateDefaultsResult == true)
                            {
                                // build the filename for this supports file and initialize the material name
                                String sName = model.ModelWorkName;
                                // Support file name is the work name up to its last '.', plus
                                // "_s.stl". For example, "gear.stl" becomes "gear_s.stl".
                                // ModelWorkName must contain a '.' for Remove to get a valid
                                // index.
                                sName = sName.Remove(sName.LastIndexOf('.')) + "_s" + ".stl";
                                // The model colour is stored as 0–255 channel values and is scaled
                                // to 0–1 floats for the new Model. For example, red 255 gives 1.0
                                // and 128 gives about 0.502.
                                float[] sColor = new float[3];
                                sColor[0] = m_Config.global.m_ModelColor.red / 255f;
                                sColor[1] = m_Config.global.m_ModelColor.green / 255f;
                                sColor[2] = m_Config.global.m_ModelColor.blue / 255f;

                                // Marking the new model as STL_SUPPORTS is what the cleanup loops
                                // use to find and remove it at the end of the pass or on abort.
                                Model newStl = new Model(sColor, m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS, MODEL_TYPE.STL_SUPPORTS, -1);
                                newStl.ModelName = sName;
                                newStl.ModelWorkName = sName;
                                // since we're writing it out in our own CS, scale ourselves
                                newStl.ModelUnits = model.ModelUnits;
                                // The support geometry is in the parent model's coordinate space,
                                // so it takes the parent's units and unit scale.
                                newStl.unitScale = model.unitScale;

                                supportList.Add(newStl);

                                // After a support model is made, the ODF and CTL intermediates are
                                // deleted if cleanup is on. Only IOException is caught; it is
                                // reported and the print carries on. FileInfo.Delete raises no
                                // exception for a file that is already gone.
                                if (m_Config.global.NorvirexCleanUp == true)
                                {
                                    // Delete the ODF and CTL based on if "Cleanup files" is checked.
                                    System.IO.FileInfo ODFf = new System.IO.FileInfo(model.ODFFileName);
                                    try
                                    {
                                        ODFf.Delete();
                                    }
                                    catch (System.IO.IOException e)
                                    {
                                        // DisplayMessageBox only queues the box when called off
                                        // the UI thread. The loop does not wait for the user to
                                        // dismiss it.
                                        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
                                    }
                                    System.IO.FileInfo CTLf = new FileInfo(model.CTLFileName);
                                    try
                                    {
                                        CTLf.Delete();
                                    }
                                    catch (IOException e)
                                    {
                                        DisplayMessageBox("Error deleting intermediate file: \r" + e.Message);
                                    }
                                }
                            }
                            else
                            {
                                // No support model is added for this model, and supportError stops
                                // this output file from being sliced or built.
                                DisplayMessageBox("Error creating supports: " + model.ModelNameOnly);
                                supportError = 1;
                            }
                        }	// else report the generation of suppoort error
                        else
                        {
                            DisplayMessageBox("Error creating supports: " + model.ModelNameOnly);
                            supportError = 1;
                        }

                        // An abort here returns from PrintModels at once. That skips support
                        // removal, dialog closing and the results message; AbortBackgroundThread
                        // removes the supports and closes the dialog itself.
                        if (abortPrint == true)
                            return;
                    }
                }

                // The list is changed under ModelListLock so that other code taking that lock does
                // not see it half-updated.
                if (supportError == 0)
                {
                    ModelListLock.WaitOne();
                    foreach (Model supports in supportList)
                    {
                        platform.ModelList.Add(supports);    // Support structures have been created.  Add them to list of displayed objects
                    }
                    ModelListLock.Release();
                }

                float percentComplete = 0.0f;
                int TotalLayersToBeProcessed = 0;
                // Slice the objects and the supports in the platform.ModelList
                if (supportError == 0)
                {
                    // This loop covers the original models plus the support models just added, so
                    // each support file gets its own slice pass.
                    m_Progress = PROGRESS.Slizing;
                    foreach (Model aModel in platform.ModelList)
                    {
                        if (abortPrint == true)
                            break;	// see if we were interrupted

                        ClearProgress();
                        m_CurrentModelName = aModel.ModelName;
                        m_CurrentModelName = m_CurrentModelName.Substring(m_CurrentModelName.LastIndexOf("\\") + 1);
                        m_CurrentModelName = m_CurrentModelName.Remove(m_CurrentModelName.LastIndexOf('.'));
                        // Progress is pushed directly here: UpdateProgress has no Slizing branch,
                        // so the timer does not drive the bar while slicing.
                        SetProgress(0.0, "Preparing\r\"" + m_CurrentModelName + "\"");

                        // Models that override configuration keep their own border, skin and
                        // compensation settings. Other models take them from the current profile.
                        // A creation file also keeps its own CreateRaft.
                        aModel.LayerThickness = m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS;
                        // if the model is not using it's overide params, use the appropriate ui setting
                        if (aModel.OverrideConfigurationParams == false)
                        {
                            // we should not use the global setting if the model is creation and has it's own raft option
                            if (aModel.CreationFile == false)
                                aModel.CreateRaft = m_Config.global.CreateRaft;
                            aModel.MultipleBorders = m_Config.CurrentPrintMode.MultipleBoundaries;
                            aModel.MultipleBorderOffset = (float)m_Config.CurrentPrintMode.MultipleBoundersOffset;
                            aModel.LineWidthCompensation = m_Config.CurrentPrintMode.LineWidthCompensation;
                            aModel.RandomizeBoundaries = m_Config.CurrentPrintMode.RandomizePolylists;
                            aModel.NumberOfSkins = m_Config.CurrentPrintMode.NumberOfSkins;
                            aModel.NewComp = m_Config.global.NewComp;
                        }
                        // The three file names are emptied so nothing from the previous pass is
                        // left in them. zsliceAPI is then given crgFileName, and AddSliceModel
                        // later reads sliFileName.
                        aModel.sliMessageFileName = "";
                        aModel.sliFileName = "";
                        aModel.crgFileName = "";
                        aModel.CreateSliceParamsFile(aModel.ModelWorkName, aModel.ModelType);
                        zsliceAPI(aModel.crgFileName.ToString());

                        // Monitor the zslice progress
                        // Calculate percent complete based on the number of layers we expect to see & total this model has
                        System.Threading.Thread.Sleep(2000);
                        // The total layer count is read only once the slicer reports a current
                        // layer of at least 1, after a first 2-second wait. The loop polls once a
                        // second.
                        while (getCurrentLayerAPI() < 1)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        TotalLayersToBeProcessed = getTotalLayersAPI();
                        while (getCurrentLayerAPI() < TotalLayersToBeProcessed - 1)
                        {
                            // Percent is current layer over total, times 100. For example, layer
                            // 30 of 120 gives 25%. Polling stops at total minus one (119 of 120);
                            // waitForSliceToComplete(0) then covers the rest and the bar is set to
                            // 100.
                            percentComplete = (float)getCurrentLayerAPI() / TotalLayersToBeProcessed * 100.0f;
                            SetProgress(percentComplete, "Preparing\r\"" + m_CurrentModelName + "\"");
                            System.Threading.Thread.Sleep(1000);
                        }
                        waitForSliceToComplete(0);
                        SetProgress(100.0, "Preparing\r\"" + m_CurrentModelName + "\"");

                        // Hatch spacing follows the fill choice: AlmostHollow uses the low hatch
                        // and SemiSolid the high hatch. Any other fill, such as SemiHollow, uses
                        // the medium hatch.
                        float fillspacing = 0.0f;
                        if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow)
                        {
                            fillspacing = m_Config.CurrentPrintMode.CUBE_LOW_HATCH;
                        }
                        else if (m_Config.global.PrintFill == PRINTFILL.SemiSolid)
                        {
                            fillspacing = m_Config.CurrentPrintMode.CUBE_HIGH_HATCH;
                        }
                        else
                        {
                            fillspacing = m_Config.CurrentPrintMode.CUBE_MEDIUM_HATCH;
                        }
                        // The sliced file is registered for the build together with this profile's
                        // fill and retraction values, unless an abort arrived during slicing.
                        if (abortPrint == false)
                            AddSliceModel(aModel.sliFileName, m_Config.CurrentPrintMode.CUBE_FILL_SPACING,
                                      m_Config.CurrentPrintMode.CUBE_FILL_DOWN_SPACING, m_Config.CurrentPrintMode.CUBE_FILL_DOWN_ANGLE,
                                      fillspacing, m_Config.CurrentPrintMode.CUBE_MIN_FILL_VECTOR,
                                      m_Config.CurrentPrintMode.CUBE_FILL_RETRACTION, m_Config.CurrentPrintMode.CUBE_HATCH_RETRACTION, m_Config.CurrentPrintMode.CUBE_NEW_RETRACTION);
                    }
                }

                // Resets the bar and name before the build step sets its own label.
                ClearProgress();			// clear progress for build vectors

                // A file is built only when no abort happened and supports were made for every
                // model that needed them.
                if (abortPrint == false && supportError == 0)
                {
                    // Set build parameters
                    String modelStr = CubeFileName;
                    // Only the file name, without its folder, is shown in the progress text. For
                    // example, "C:\out\part.cube" shows as "part.cube".
                    modelStr = modelStr.Substring(modelStr.LastIndexOf("\\") + 1);
                    // Every timing, speed and temperature value comes from the profile chosen at
                    // the top of this iteration. All of them are set before CreateCubeFile runs in
                    // the same pass.
                    SET_CUBE_MIN_LAYER_TIME(m_Config.CurrentPrintMode.CUBE_MIN_LAYER_TIME, m_Config.CurrentPrintMode.QuickLayerMaxTime, m_Config.CurrentPrintMode.QuickLayerTemperature, m_Config.CurrentPrintMode.QuickLayerDwellTime);
                    SET_CUBE_JUMP_SPEED(m_Config.CurrentPrintMode.CUBE_JUMP_SPEED);
                    SET_CUBE_DRAW_RAFT_PART_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_PART_SPEED);
                    SET_CUBE_DRAW_RAFT_PLATFORM_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_PLATFORM_SPEED);
                    SET__CUBE_DRAW_RAFT_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_SPEED);
                    SET_CUBE_DRAW_FILL_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_FILL_SPEED);
                    SET_CUBE_DRAW_HATCH_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_HATCH_SPEED);
                    SET_CUBE_DRAW_SUPPORT_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_SUPPORT_SPEED);
                    SET_CUBE_DRAW_BORDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_BORDER_SPEED);
                    SET_CUBE_DRAW_SHORT_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_SHORT_SPEED);
                    SET_CUBE_INITIAL_DWELL_TIME(m_Config.CurrentPrintMode.CUBE_INITIAL_DWELL_TIME);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_SPEED);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_SUPPORT_SPEED);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_SPEED);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_TEMP);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_BORDER_EXTRUDER_RPM);
                    SET_CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM(m_Config.CurrentPrintMode.CUBE_DRAW_NO_RAFT_FIRSTLAYER_FILL_EXTRUDER_RPM);

                    // This second group is extruder speeds, set the same way from the current
                    // profile.
                    SET_CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_PART_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_PLATFORM_EXTRUDER_SPEED);
                    SET__CUBE_DRAW_RAFT_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_RAFT_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_FILL_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_FILL_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_HATCH_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_HATCH_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_SUPPORT_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_SUPPORT_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_BORDER_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_BORDER_EXTRUDER_SPEED);
                    SET_CUBE_DRAW_SHORT_EXTRUDER_SPEED(m_Config.CurrentPrintMode.CUBE_DRAW_SHORT_EXTRUDER_SPEED);
                    SET_CUBE_EXTRUDER_1_BUILD_TEMP(m_Config.CurrentPrintMode.CUBE_EXTRUDER_1_BUILD_TEMP);
                    SET_CUBE_EXTRUDER_2_BUILD_TEMP(m_Config.CurrentPrintMode.CUBE_EXTRUDER_2_BUILD_TEMP);
                    SET_CUBE_PART_FAN_OPTIONS(m_Config.CurrentPrintMode.QuickLayerPartFanOn, m_Config.CurrentPrintMode.PartFanOnLayer);
                    // CUBE2 takes FirmwareVersion2; every other printer model uses
                    // FirmwareVersion.
                    String fwVersion = FirmwareVersion;
                    if (m_Config.global.Model == MODEL.CUBE2)
                    {
                        //For cube 2's the fw version comes from the zipped firmware files
                        fwVersion = FirmwareVersion2;
                    }
                    SetFirmwareVersion(fwVersion);
                    //-----------------------------------------
                    // Save vector data to Cube build file
                    foreach (String DRM in listDRMKeyValues)
                        AddDRM(DRM);

                    SetProgress(0.0, "Creating Cube Print File\r\"" + modelStr + "\"");
                    // The units passed to CreateCubeFile come from the first listed model, so
                    // platform.ModelList must not be empty here.
                    Model firstModel = (Model)platform.ModelList[0];
                    // The flag is 0 for PLA and 1 for ABS. For PLAABS it is 1 except on the first
                    // output file.
                    int materialabs = 0;
                    if (m_Config.global.Material == MATERIAL.ABS)
                        materialabs = 1;
                    // Under mixed material the first cube file is built with the PLA settings
                    // above, so only the later (ABS) files set this flag.
                    if (m_Config.global.Material == MATERIAL.PLAABS && printedModels != 1)
                        materialabs = 1;
                    // Printer code is 1 for MODEL.CUBE and 2 for anything else, CUBE2 included.
                    int model = 2;
                    if (m_Config.global.Model == MODEL.CUBE)
                        model = 1;
                    CreateCubeFile(CubeFileName, m_Config.global.BuildExtentX, m_Config.global.BuildExtentY, (int)firstModel.ModelUnits,
                        LicenseKeyEnabled, materialabs, model);

                    SetProgress(100.0, "Creating Cube Print File\r\"" + modelStr + "\"");
                }

                //----------------------------------------------
                // Clean up temporary files
                if (m_Config.global.NorvirexCleanUp == true && cubeFileNames.Count == printedModels)
                    CleanUpPrint();

                // Now clean up Model List
                ModelListLock.WaitOne();
                // Walking back to front keeps RemoveAt from shifting entries not yet visited. For
                // example, [A, S1, B, S2] loses S2 at i=3 and S1 at i=1, leaving [A, B] for the
                // next output file.
                for (int i = platform.ModelList.Count - 1; i >= 0; i--)
                {
                    Model model = (Model)platform.ModelList[i];
                    if (model.ModelType == MODEL_TYPE.STL_SUPPORTS)
                        platform.ModelList.RemoveAt(i);
                }
                ModelListLock.Release();

                // Only the last pass resets the phase and closes the dialog, so the dialog stays
                // open across all output files.
                if (cubeFileNames.Count == printedModels)
                {
                    m_Progress = PROGRESS.Idle;
                    ClearProgress();
                    CloseProgressDlg();
                }
                // Incremented after the last-file checks and before the next pass picks its
                // material.
                printedModels++;
                if (abortPrint == false && supportError == 0)
                {
                    // logging the build time
                    float timeInMinutes = GetBTETime();
                    int hours = 0;
                    int mins = 0;
                    // The cast binds before the division, so the minutes are truncated first. For
                    // example, 135.7 minutes gives (int)135.7 = 135, 135 / 60 = 2 hours, and
                    // (int)(135.7 − 120) = 15 minutes.
                    hours = (int)timeInMinutes / 60;
                    mins = (int)(timeInMinutes - (hours * 60));
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(cubeFilename);
                    String buildtimeString = fileName + ": " + hours + " hours " + mins + " minutes";
                    printResults.Add(buildtimeString);
                }
            } // end of foreach cube filename
            // Result lines are joined with "\n", with no leading or trailing break. If no file
            // succeeded, the message box is still shown, with empty text.
            String message = "";
            {
                int resultCount = 0;
                foreach (String printResult in printResults)
                {
                    if (resultCount > 0)
                    {
                        message += "\n";
                    }
                    message += printResult;
                    resultCount++;
                }
                DisplayMessageBox(message);
            }
        }
        /// <summary>
        /// Stops whichever background job is running. For the print thread it sets abortPrint and
        /// signals the native stages in pipeline order: support conversion, defaults generation,
        /// slicing, then build. There is a 500 ms pause after each signal, and then intermediates
        /// and support models are removed. For the Verify thread it calls only verifyAbort. In both
        /// cases the thread is then aborted, the dialog closed and a confirmation shown.
        /// </summary>
        public void AbortBackgroundThread()
        {
            // Setting Idle first makes the timer tick and UpdateProgress stop touching the dialog
            // while the abort runs.
            m_Progress = PROGRESS.Idle;

            if (m_BackgrndThread.Name == "PrintModels")
            {
                // PrintModels reads abortPrint at its checkpoints, so a loop between calls can
                // stop on its own before Thread.Abort arrives.
                abortPrint = true;
                AbortCtl2odf(true);
                System.Threading.Thread.Sleep(500);
                AbortGenDefaults(true);
                System.Threading.Thread.Sleep(500);
                zsliceAbortAPI(1);
                System.Threading.Thread.Sleep(500);
                ConvergeAbort(1);
                System.Threading.Thread.Sleep(500);
                // Delete any temp files/supports
                CleanUpPrint();
                // Same back-to-front removal as in PrintModels, because an abort can leave support
                // models in the list.
                ModelListLock.WaitOne();
                for (int i = platform.ModelList.Count - 1; i >= 0; i--)
                {
                    Model model = (Model)platform.ModelList[i];
                    if (model.ModelType == MODEL_TYPE.STL_SUPPORTS)
                        platform.ModelList.RemoveAt(i);
                }
                ModelListLock.Release();
            }
            if (m_BackgrndThread.Name == "Verify")
            {
                verifyAbort(1);
            }

            // Thread.Abort raises ThreadAbortException on the background thread, which ends it
            // even if it is inside one of the polling loops.
            m_BackgrndThread.Abort();
            ClearProgress();
            CloseProgressDlg();

            // This box is shown directly rather than through DisplayMessageBox, so it is not
            // passed to the dispatcher.
            DLGMessageBox messageBox = new DLGMessageBox(System.Windows.MessageBoxButton.OK);
            messageBox._ShowDialog(this, "Process aborted successfully.");
        }
        /// <summary>
        /// Resets every progress source the dialog can read: link progress, the current model and
        /// name, and the native stage counters. It then sets the bar to 0 with an empty label.
        /// Callers set m_CurrentModelName after this call, not before.
        /// </summary>
        private void ClearProgress()
        {
            // Cubelink Progress
            m_CubeLinkProgress = 0.0;

            // build_CBI Progress
            m_CurrentModel = null;
            m_CurrentModelName = "";

            ClearCtl2odfProgress();
            ClearGenDefaultsProgress();
            ClearVerifyProgress();

            SetProgress(0.0, "");

        }
        /// <summary>
        /// The timer calls this to pull progress for the current phase from that phase's own source
        /// and label it. Phases with no branch here, such as Slizing and Print, get nothing from
        /// the timer; their bar moves only through direct SetProgress calls.
        /// </summary>
        private void UpdateProgress()
        {
            if (m_Progress == PROGRESS.Idle)
            {
                return;
            }
            double progress = 0.0;
            // Support Generation is split into 2 progress segments
            if (m_Progress == PROGRESS.SupportGeneration)
            {
                // The two support stages each fill half the bar. For example, 100 from ctl2odf and
                // 40 from defaults generation give 50 + 20 = 70.
                progress = GetCtl2odfProgress() * 0.5 + GetGenDefaultsProgress() * 0.5;
                SetProgress(progress, "Generating Supports\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.Verify)
            {
                progress = GetVerifyProgress();

                // The Verify label shows the name without its folder, for example "C:\m\cup.stl"
                // becomes "cup.stl".
                String name = m_CurrentModelName;
                name = name.Substring(name.LastIndexOf("\\") + 1);
                SetProgress(progress, "Fix\r\"" + name + "\"");
            }
            else if (m_Progress == PROGRESS.ReadCube)
            {
                progress = GetCubeProgress();
                SetProgress(progress, "Reading Cube File\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.ReadCreation)
            {
                // While a creation file is being read, the progress is the model's own Progress
                // value. Before m_CurrentModel is set the bar shows 0.
                if (m_CurrentModel != null)
                    progress = m_CurrentModel.Progress;
                else
                    progress = 0.0;
                SetProgress(progress, "Reading Creation File\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.WriteCreation)
            {
                // Saving reads m_ProgressART, but only once m_CurrentModel is set; until then it
                // shows 0.
                if (m_CurrentModel != null)
                    progress = m_ProgressART;
                else
                    progress = 0.0;
                SetProgress(progress, "Saving Creation File\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.WriteSTL)
            {
                if (m_CurrentModel != null)
                    progress = m_CurrentModel.Progress;
                else
                    progress = 0.0;
                SetProgress(progress, "Writing File\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.ReadSTL)
            {
                if (m_CurrentModel != null)
                    progress = m_CurrentModel.Progress;
                else
                    progress = 0.0;
                SetProgress(progress, "Reading File\r\"" + m_CurrentModelName + "\"");
            }
            else if (m_Progress == PROGRESS.LinkCube)
            {
                // Fake progress based on expected cube link time
                m_CubeLinkProgress += m_TimerInterval / cubeInterface.MaxLinkTime * 100.0;
                // Linking has no real progress source, so each tick adds m_TimerInterval divided
                // by MaxLinkTime, times 100. For example, an interval of 0.5 and a MaxLinkTime of
                // 10 add 5 per tick and reach 100 after 20 ticks. The two values must be in the
                // same time unit. ClearProgress resets the sum to 0.
                SetProgress(m_CubeLinkProgress, "Connecting to Cube");
            }
        }
        /// <summary>
        /// Updates the progress bar value and label. On the UI thread it writes the dialog
        /// directly. From any other thread it queues itself and returns at once, so worker threads
        /// never wait on the UI. Queued updates at the same priority run in the order they were
        /// posted.
        /// </summary>
        private void SetProgress(double Value, String Task)
        {
            // see http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.checkaccess(v=vs.90).aspx
            // Instead of using CheckAccess, you can use VerifyAccess. Your code does not 
            // need to determine whether a call is required (because you know that a call is 
            // required because of the execution context) and VerifyAccess provides a void 
            // return value instead of a Boolean. 
            // In Silverlight you cannot syncronously make cross thread calls to the dispatcher thread, so always use BeginInvoke.
            // all calls to DLG functions are on the dispatch threads. no need to marshall

            if (this.Dispatcher.CheckAccess())
            {
                // With no dialog open the update is simply dropped.
                if (m_DLGProgress != null)
                {
                    m_DLGProgress.Progress = Value;
                    m_DLGProgress.Task = Task;
                }
            }
            else
            {
                // The queued call re-enters SetProgress on the dispatcher thread, where CheckAccess
                // is true and the first branch runs.
                DELEGATE_VoidDoubleString Mydel = new DELEGATE_VoidDoubleString(SetProgress);
                // Always use BeginInvoke only. May result in poor performance if you use Invoke.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, Mydel, Value, Task);
            }

        }
        //Use void instead of Public bool because no return value is being obtained
        private void CloseProgressDlg()
        {
            // Marshals to the UI thread like SetProgress. Nulling m_DLGProgress makes later
            // SetProgress calls no-ops until a new dialog is made.
            if (this.Dispatcher.CheckAccess())
            {
                if (m_DLGProgress != null)
                {
                    m_DLGProgress.Close();
                    m_DLGProgress = null;
                }
            }
            else
            {
                // Always use BeginInvoke only. May result in poor performance if you use Invoke.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DELEGATE_VoidVoid(CloseProgressDlg));
            }
        }
        /// <summary>
        /// Hiding keeps the instance, so SetProgress keeps updating it and ShowProgressDlg can
        /// bring it back with current values.
        /// </summary>
        private void HideProgressDlg()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (m_DLGProgress != null)
                    m_DLGProgress.Hide();
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DELEGATE_VoidVoid(HideProgressDlg));
            }
        }
        /// <summary>
        /// This does nothing if no dialog instance exists, because a new one is only made by the
        /// code that starts a job.
        /// </summary>
        private void ShowProgressDlg()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (m_DLGProgress != null)
                    m_DLGProgress.Show();
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DELEGATE_VoidVoid(ShowProgressDlg));
            }
        }
        /// <summary>
        /// From a worker thread the box is queued and the call returns right away. PrintModels
        /// therefore keeps running, and several boxes can pile up while the user reads the first.
        /// </summary>
        private void DisplayMessageBox(String Msg)
        {
            if (this.Dispatcher.CheckAccess())
            {
                DLGMessageBox messageBox = new DLGMessageBox(System.Windows.MessageBoxButton.OK);
                messageBox._ShowDialog(this, Msg);
            }
            else
            {
                DELEGATE_VoidString Mydel = new DELEGATE_VoidString(DisplayMessageBox);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, Mydel, Msg);
            }
        }

        #region Clear Orientation & Scale Dlg
        /// <summary>
        /// Same pattern as the dialog helpers: it clears the orientation and scale dialog directly
        /// on the UI thread, or queues the call from any other thread.
        /// </summary>
        private void ClearOrientScaleDlg()
        {
            if (this.Dispatcher.CheckAccess())
            {
                m_DLGOrientScale.Clear();
            }
            else
            {
                DELEGATE_VoidVoid Mydel = new DELEGATE_VoidVoid(ClearOrientScaleDlg);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, Mydel);
            }
        }
        #endregion



        /// <summary>
        /// Runs the native CTL-to-ODF support step with an argv-style array: program name, CTL
        /// file, "-p", style file path and work name. The count 5 matches the array length. The
        /// support angle comes from the model when it overrides configuration, otherwise from the
        /// global degrees setting. Offsets and spacing are 0, licences are off and the pattern is
        /// curtain. As a side effect m_SupportPattern is set. It returns true only when the native
        /// call returns 0.
        /// </summary>
        private bool _ctl2odf(Model model)
        {
            int retValue = 9;
            bool result;
            String[] inputs = new String[5];
            inputs[0] = "ctl2odfMain";
            inputs[1] = model.CTLFileName;
            inputs[2] = "-p";
            // Support Style file must be fully qualified to work
            String styleFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\" + m_Config.CurrentPrintMode.SupportStyleFile;
            inputs[3] = styleFile;
            inputs[4] = model.ModelWorkName;
            int angle = 0;
            if (model.OverrideConfigurationParams == true)
                angle = (int)model.SupportAngle;
            else
                angle = m_Config.global.SupportAngleDeg;

            int gridSize = m_Config.global.GridSize;
            float xOffset = 0.0f;												// Xoffset from center to bring model into the middle of the printable area for the printer	
            float yOffset = 0.0f;												// Yoffset from center to bring model into the middle of the printable area for the printer
            // m_SupportPattern is a shared field, so this call also changes what other code
            // reading it will see.
            m_SupportPattern = SUPPORTTYPE.CURTAIN_SUPPORTS;
            float supportOffset = 0.0f;
            float gridSpacing = 0.0f;
            LICENSE lic = LICENSE.LICENSE_OFF;
            LICENSE lic2 = LICENSE.LICENSE_OFF;
            // A fresh ModelMatrix supplies the matrix array the native signature expects; none of
            // the model's own transforms are passed.
            ModelMatrix dummyData = new ModelMatrix();

            // New feature, allows the user to disable support generation for overhang regions (we detect)
            // By default we do this, this tells us if we should not do it.
            SetSupportGenerationParams(m_Config.CurrentPrintMode.RemoveOverhangRegions, m_Config.CurrentPrintMode.OverhangRegionThresholdMM);


            // we can just use the model units here since it is mm per model anyways.. no matter what is selected.
            retValue = ctl2odf(
                        5,
                        inputs,
                        angle,
                        gridSize,
                        xOffset,
                        yOffset,
                        (int)m_SupportPattern,
                        supportOffset,
                        gridSpacing,
                        (int)lic,
                        (int)lic2,
                        (int)model.ModelUnits,
                        true,
                        dummyData.fMatrixData);

            // A native return of 0 means success; any other value, including the starting 9 if the
            // call left it unchanged, maps to false.
            if (retValue == 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Runs the native defaults-generation step on the ODF that _ctl2odf produced. Its argv
        /// array holds the program name, ODF file, "-p" and the style file as stored, without the
        /// folder prefix _ctl2odf adds. Mark scales come from the build extents, and orientation,
        /// scale and line marks are all turned on. It returns true only when the native call
        /// returns 0.
        /// </summary>
        private bool _GenerateDefaults(Model model)
        {
            int retValue = 9;
            bool result;
            String[] inputs = new String[4];
            inputs[0] = "GenerateDefaultsMain";
            inputs[1] = model.ODFFileName;
            inputs[2] = "-p";
            inputs[3] = m_Config.CurrentPrintMode.SupportStyleFile;
            int isCoarse = 0;
            int UseDefaults = 23;
            int isNetworkBase = 0;
            // The mark scales on X, Y and Z are the build volume extents from the global settings.
            float markScale = m_Config.global.BuildExtentX;
            float markScaleY = m_Config.global.BuildExtentY;
            float markScaleZ = m_Config.global.BuildExtentZ;
            float markScaleOffsetX = 0.0f;
            float markScaleOffsetY = 0.0f;
            // The layer thickness is divided by model.IN_MM to get the line width offset.
            float lineWidthOffset = m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS / model.IN_MM;
            int addOrientationMarks = 1;
            int addScaleMarks = 1;
            int addLineMarks = 1;

            retValue = GenerateDefaults(
                        4,
                        inputs,
                        isCoarse,
                        UseDefaults,
                        isNetworkBase,
						markScale,
                        markScaleY,
                        markScaleZ,
                        markScaleOffsetX,
                        markScaleOffsetY,
                        lineWidthOffset,
                        addOrientationMarks,
                        addScaleMarks,
                        addLineMarks);
            // As in _ctl2odf, 0 is the only success code.
            if (retValue == 0)
            {
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }
        //============================================================
        // btnSendPrntFile_Click
        //============================================================
        private void btnSendPrntFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sending needs a live link. Without one the attempt is logged and the user is told to
            // link first, and no dialog or file work starts.
            if (cubeInterface.CubeInterfaceConnectionStatus != CubeInterface.CubeInterface.CubeInterfaceStatusEvent.CubeConnected)
            {
                CubeInterface.DiagsLog.WriteLine("ERROR: Not connected to Cube");
                DLGMessageBox alert = new DLGMessageBox(System.Windows.MessageBoxButton.OK);
                alert._ShowDialog(this, "The Cube is not connected.\rPlease click on Link Cube first\rto connect to the Cube.");
                return;
            }

            // Invoke Open File Dialog
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // The file dialog opens on the most recent build name, so a file just built by
            // PrintModels is offered first.
            dialog.FileName = CubeFileName; 	// Default file name
            dialog.DefaultExt = ".cube"; 		// Default file extension
            dialog.Filter = "Cube File (.cube)|*.cube"; // Filter files by extension

            // Show OpenFile dialog box
            Nullable<bool> result = dialog.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                // CubeFileName changes only when the user confirms the dialog.
                CubeFileName = dialog.FileName;

                // UpdateProgress has no Print branch, so the timer does not drive this bar.
                m_Progress = PROGRESS.Print;
                // Any older dialog is closed first. On the UI thread this runs at once, before the
                // new instance replaces m_DLGProgress.
                CloseProgressDlg();
                m_DLGProgress = new DLGProgress(true);
                m_DLGProgress.Owner = this;
                m_DLGProgress.Show();
                ClearProgress();

                // The printer type is requested before the build file is sent.
                cubeInterface.SendGetCubeType();
                try
                {
                    CubeInterface.DiagsLog.WriteLine("Initiate send build file");
                    // Only ApplicationException is handled: it sets the phase back to Idle, shows
                    // the failure with the file name only, and closes the dialog. Any other
                    // exception type is not caught here.
                    cubeInterface.SendBuildFile(CubeFileName);
                }
                catch (ApplicationException exception)
                {
                    CubeInterface.DiagsLog.WriteLine("cubeInterface.SendBuildFile exception :\n" + exception.ToString());
                    m_Progress = PROGRESS.Idle;
                    DLGMessageBox messageBox = new DLGMessageBox(System.Windows.MessageBoxButton.OK);
                    String message = CubeFileName;
                    message = message.Substring(message.LastIndexOf("\\") + 1);
                    messageBox._ShowDialog(this, "Failed sending build file to Cube\r\"" + message + "\"", 13.0, -10.0, -125.0);
                    CloseProgressDlg();
                }
            }
            else
            {
                // Cancelling the file dialog is only logged; no progress dialog has been made at
                // this point.
                CubeInterface.DiagsLog.WriteLine("ERROR: User did not select a build file");
            }

        }
        //============================================================
        // btnPrintOptions_Click
        //============================================================
        private void btnPrintOptions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_DLGOptions._Show(this, m_Config);
        }

        //============================================================
        // btnColors_Click
        //============================================================
        private void btnColors_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_DLGColor._Show(this);
        }
        //============================================================
        // btnModelInfo_Click
        //============================================================
        private void btnModelInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both dialogs can open in turn, one for the platform models and one for a loaded
            // build file.
            if (platform.ModelList.Count > 0)
                _DLGModelInfo._Show(platform.ModelList, this);
            if (CubeLoaded == true)
                m_DLGCubeFileInfo._Show(this);
        }

        /// <summary>
        /// Progress is refreshed only while a dialog exists and a job phase is active, so idle
        /// ticks cost nothing.
        /// </summary>
        private void m_dispatcherTimer_Tick(Object sender, EventArgs e)
        {
            if (m_DLGProgress != null)
                if (m_Progress != PROGRESS.Idle)
                    UpdateProgress();
        }
    }
}
