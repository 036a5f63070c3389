/*
 * Saves and loads .creation files: a length-prefixed XML header followed by one binary STL body
 * per model, with the whole buffer enciphered. WriteCreation has xmlwriter_creation build the
 * header from the global configuration and platform.ModelList, then appends each model's triangles
 * with its current matrix applied, pads the buffer and enciphers it. ReadCreation reverses this on
 * the background thread. It deciphers the buffer, parses the header into global settings and new
 * Model objects, reconciles DRM keys with listDRMKeyValues, then reads the STL bodies in file
 * order, waiting for each model to reach platform.ModelList. btnOpen_Click routes a chosen file to
 * the matching reader by its extension.
 */
using System;
using System.Windows;
namespace Norvirex {
    public partial class MainWindow : System.Windows.Window {        public void ReadCreation(string filename) {
            // btnOpen_Click launches this on m_BackgrndThread. It reads and deciphers the whole
            // file, checks the XML length, parses the XML in one pass, then reads the STL bodies
            // after the header from stlsStream. Global settings in m_Config change as soon as
            // their elements are parsed, before any DRM check or STL read. A format error in the
            // XML or its numbers propagates out once the finally block has run.
            System.IO.BinaryReader reader = null;
            string a;
            Byte[] tempArray = null;
            System.IO.MemoryStream xmlStream = new System.IO.MemoryStream();
            System.IO.MemoryStream stlsStream = new System.IO.MemoryStream();
            byte[] countBytes = new byte[4];
            System.Collections.ArrayList keyvals = new System.Collections.ArrayList();
            System.Collections.ArrayList newModels = new System.Collections.ArrayList();
            // Set to the creation file's own name first, so the header failure message names that
            // file. Each model that is built later replaces it with its own file name.
            m_CurrentModelName = System.IO.Path.GetFileNameWithoutExtension(filename);
            // Opened before the try, so a missing or locked file throws to the caller without the
            // finally block running.
            reader = new System.IO.BinaryReader(System.IO.File.Open(filename, System.IO.FileMode.Open));
            try
            {
                int length = (int)reader.BaseStream.Length;

                // The whole file is held in memory. The reader is closed as soon as the bytes are
                // in, and the finally block disposes it again if a later step throws.
                tempArray = reader.ReadBytes(length);

                // Deciphered over its full length; all parsing below works on this buffer.
                BlowfishEncrypt.Decipher(tempArray, length);

                reader.Close();

                stlsStream.Write(tempArray, 0, length);
                stlsStream.Seek(0, System.IO.SeekOrigin.Begin);
                // The count is read with BitConverter in the machine's byte order, which is how
                // xmlwriter_creation wrote it.
                stlsStream.Read(countBytes, 0, 4);
                int headercount = BitConverter.ToInt32(countBytes, 0);
                // The XML length must fit in the bytes after the 4-byte prefix; for a 100-byte
                // file it may be 0 to 96. This early return re-enables the buttons itself, because
                // the call after the finally block is skipped.
                if (headercount < 0 || headercount > length - 4)
                {
                    stlsStream.Close();
                    DisplayMessageBox("Failed reading creation file:\r\"" + m_CurrentModelName + "\"");
                    ClearProgress();
                    CloseProgressDlg();
                    EnblAllButtons();
                    return;
                }
                // The header is copied into its own stream so the XmlReader never reaches the
                // binary STL data. stlsStream is left at the first STL body.
                byte[] xmlheader = new byte[headercount];
                stlsStream.Read(xmlheader, 0, headercount);
                xmlStream.Write(xmlheader, 0, headercount);
                xmlStream.Seek(0, System.IO.SeekOrigin.Begin);
                // set values to read and log
                bool newModel = false;
                // These per-model values are not reset when a model is built. A model whose XML
                // omits an element keeps the previous model's value, or these defaults if it is
                // the first model.
                string xml_name = "";
                Units xml_units = Units.MM;
                float xml_layerthickness = 0.25f;
                MODEL_TYPE xml_type = MODEL_TYPE.STL;
                int boundaries = 1;
                float offset = 0.4f;
                float compensation = 0;
                bool overrideParams = false;
                bool randomize = false;
                bool retraction = false;
                bool raft = true;
                bool comp = false;
                float supportangle = 30;
                bool supports = true;
                float hatch_retraction = 0;
                float fill_retraction = 0;
                float fill_down_spacing = 0;
                float fill_down_angle = 0;
                float fill_spacing = 0;
                float fill_minimum_length = 0;
                int numberOfSkins = 2;
                // applied to created objects
                float scale = 1;
                float translateX = 0;
                float translateY = 0;
                float rotateX = 0;
                float rotateY = 0;
                float rotateZ = 0;
                // Units of the file as a whole. ReadSTL receives them for every model and uses
                // them to decide on rescaling.
                Units creationUnits = Units.MM;
                // set default values;
                int cube = 1;
                int style = 1;
                int material = 1;
                using (System.Xml.XmlReader xmlreader = System.Xml.XmlReader.Create(xmlStream))
                {
                    while (xmlreader.Read())
                    {
                        // Each test is its own if, not an else branch. After ReadString consumes
                        // one element, the next tests look at whatever node the reader has
                        // reached, so one pass of the loop can handle several elements.
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "client_version")
                        {
                            a = xmlreader.ReadString();
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "firmware_version")
                        {
                            a = xmlreader.ReadString();
                        }
                        // Every key_id from any number of Key elements is collected.
                        // xmlwriter_creation writes all keys before the first Model, so the list
                        // is complete by the time models are built.
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "key_id")
                        {
                            a = xmlreader.ReadString();
                            keyvals.Add(a);
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_units")
                        {
                            a = xmlreader.ReadString();
                            // Only the exact text MM gives millimetres; any other text, including
                            // an empty element, counts as inches.
                            if (a.CompareTo("MM") == 0)
                                creationUnits = Units.MM;
                            else
                                creationUnits = Units.Inch;
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_raft")
                        {
                            a = xmlreader.ReadString();
                            // Convert.ToBoolean accepts True or False in any letter case, as
                            // bool.ToString writes them; any other text throws FormatException and
                            // ends the load. The global raft flag and its title change at once,
                            // before the models are checked.
                            m_Config.@global.CreateRaft = Convert.ToBoolean(a);
                            SetRaftTitleStatus(m_Config.@global.CreateRaft);
                           
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_supports")
                        {
                            a = xmlreader.ReadString();
                            m_Config.@global.CreateSupports = System.Convert.ToBoolean(a);
                            SetSupportsTitleStatus(m_Config.@global.CreateSupports);
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_support_angle")
                        {
                            a = xmlreader.ReadString();
                            // Parsed as a float and truncated toward zero, so 30.9 gives 30.
                            m_Config.@global.SupportAngleDeg = (int)Convert.ToSingle(a);
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_cube")
                        {
                            a = xmlreader.ReadString();
                            cube =  System.Convert.ToInt32(a);
                            // 0 selects CUBE and any other number selects CUBE2, the inverse of
                            // the 0 or 1 written by xmlwriter_creation.
                            if (cube == 0)
                                m_Config.@global.Model = MODEL.CUBE;
                            else
                                m_Config.@global.Model = MODEL.CUBE2;
                            SetMachineModelTitleStatus(m_Config.@global.Model);
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_style")
                        {
                            a = xmlreader.ReadString();
                            style = System.Convert.ToInt32(a);
                            // 0 maps to AlmostHollow, 1 to SemiHollow and any other number to
                            // SemiSolid, matching the codes the writer uses.
                            if (style == 0)
                                m_Config.@global.PrintFill = PRINTFILL.AlmostHollow;
                            else if (style == 1)
                                m_Config.@global.PrintFill = PRINTFILL.SemiHollow;
                            else
                                m_Config.@global.PrintFill = PRINTFILL.SemiSolid; 
                            // Both fill and material are passed, so whichever of the two elements
                            // comes last leaves the title showing both.
                            SetPrintModeTitleStatus(m_Config.@global.PrintFill, m_Config.@global.Material);
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "default_material")
                        {
                            a = xmlreader.ReadString();
                            material = System.Convert.ToInt32(a);
                            // 0 maps to ABS, 1 to PLA and any other number to PLAABS.
                            if (material == 0)
                                m_Config.@global.Material = MATERIAL.ABS;
                            else if (material == 1)
                                m_Config.@global.Material = MATERIAL.PLA;
                            else
                                m_Config.@global.Material = MATERIAL.PLAABS;
                            SetPrintModeTitleStatus(m_Config.@global.PrintFill, m_Config.@global.Material);
                        }


                        // This tests NodeType alone, so it matches only while the reader sits on
                        // the Model start tag itself.
                        if ((xmlreader.NodeType == System.Xml.XmlNodeType.Element) && xmlreader.Name == "Model")
                        {
                            newModel = true;
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "id")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                System.Convert.ToInt32(a);
                            }
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "name")
                        {
                            if (newModel == true)
                            {
                                // Only the file name of the stored path is kept, joined to the
                                // creation file's folder. For example, stored C:\old\part.stl with
                                // D:\jobs\a.creation gives D:\jobs\part.stl.
                                xml_name = xmlreader.ReadString();
                                xml_name = System.IO.Path.GetDirectoryName(filename)
                                    + "\\" + System.IO.Path.GetFileName(xml_name);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "type")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                // STL_SUPPORTS is the text of MODEL_TYPE.STL_SUPPORTS as the
                                // writer stores it; any other text gives a plain STL.
                                if (a.CompareTo("STL_SUPPORTS") == 0)
                                    xml_type = MODEL_TYPE.STL_SUPPORTS;
                                else
                                    xml_type = MODEL_TYPE.STL;
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "units")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                // Stored on the model when it is built, but ReadSTL replaces
                                // ModelUnits with the default units after reading the body.
                                if (a.CompareTo("MM") == 0)
                                    xml_units = Units.MM;
                                else
                                    xml_units = Units.Inch;
                            }
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "override")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                overrideParams = System.Convert.ToBoolean(a);
                            }
                        }

                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "layer_thickness")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                // Unlike the transforms, these settings are parsed in the current
                                // culture, which matches the culture-dependent ToString used by
                                // xmlwriter_creation.
                                xml_layerthickness = System.Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "supports")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                supports = System.Convert.ToBoolean(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "support_angle")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                supportangle = System.Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "new_comp")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                comp = System.Convert.ToBoolean(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "raft")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                raft = System.Convert.ToBoolean(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "randomize")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                randomize = System.Convert.ToBoolean(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "compensation")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                compensation = System.Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "boundaries")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                boundaries = System.Convert.ToInt32(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "numberOfSkins")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                numberOfSkins = System.Convert.ToInt32(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "offset")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                offset = System.Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "retraction")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                retraction = System.Convert.ToBoolean(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "hatch_retraction")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                hatch_retraction = Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "fill_retraction")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                fill_retraction = Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "fill_down_spacing")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                fill_down_spacing = Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "fill_down_angle")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                fill_down_angle = Convert.ToSingle(a);
                            }
                        }


                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "fill_spacing")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                fill_spacing = Convert.ToSingle(a);
                            }
                        }
                        // The element is named fill_minimum, and its value ends up in the model's
                        // FillMinimum.
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "fill_minimum")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                fill_minimum_length = Convert.ToSingle(a);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "scale")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                // The transforms are written as fixed dot text ("1.0", "0.0"), so
                                // they are read in the invariant culture, not the user's.
                                scale = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "translateX")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                translateX = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "translateY")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                translateY = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "rotateX")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                rotateX = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "rotateY")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                rotateY = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        if ((xmlreader.IsStartElement() || (xmlreader.MoveToContent() == System.Xml.XmlNodeType.Element)) && xmlreader.Name == "rotateZ")
                        {
                            if (newModel == true)
                            {
                                a = xmlreader.ReadString();
                                rotateZ = Convert.ToSingle(a, System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        // At the end of a Model element, either a new Model is built from the
                        // values gathered so far or a null placeholder is queued.
                        if ((xmlreader.NodeType == System.Xml.XmlNodeType.EndElement) && xmlreader.Name == "Model")
                        {
                            bool modelfileloadalready = false;
                            // Duplicates are found by work file name. For example,
                            // D:\jobs\part.stl matches a loaded model whose ModelWorkName is
                            // D:\jobs\part_norvirex.stl.
                            foreach (Model m in platform.ModelList)
                            {
                                if (WorkFileName(xml_name) == m.ModelWorkName)
                                {
                                    modelfileloadalready = true;
                                    break;
                                }
                            }
                            if (modelfileloadalready)
                            {
                                string tempstring = System.IO.Path.GetFileNameWithoutExtension(xml_name);
                                DisplayMessageBox(tempstring + "\r is already loaded"); 
                                // Its STL body is still in the stream; null marks it to be skipped.
                                newModels.Add(null);
                            }
                            else
                            {
                                // Cleared so that per-model elements outside a Model element are
                                // ignored until the next Model start tag.
                                newModel = false;
                                // Colour channels are scaled from the configuration's 0 to 255
                                // range to 0 to 1; 255 gives 1.0 and 128 gives about 0.502.
                                float[] color = new float[3];
                                color[0] = m_Config.@global.ModelColor.red / 255f;
                                color[1] = m_Config.@global.ModelColor.green / 255f;
                                color[2] = m_Config.@global.ModelColor.blue / 255f;
                                // The number comes from counts taken now, before any model from
                                // this file is in ModelList. With an empty platform and an empty
                                // NumbersList, the first model gets 1.
                                Model tempmodel = new Model(color, xml_layerthickness, xml_type, platform.NumbersList.Count + platform.ModelList.Count + 1);
                                tempmodel.ModelName = xml_name;
                                tempmodel.ModelWorkName = WorkFileName(xml_name);
                                // After the loop, m_CurrentModel and m_CurrentModelName name the
                                // last model built from this file.
                                m_CurrentModel = tempmodel;
                                m_CurrentModelName = System.IO.Path.GetFileName(xml_name);
                                tempmodel.ModelNameOnly = m_CurrentModelName;
                                tempmodel.ModelUnits = xml_units;
                                tempmodel.OverrideConfigurationParams = overrideParams;
                                tempmodel.MultipleBorders = boundaries;
                                tempmodel.LineWidthCompensation = compensation;
                                tempmodel.MultipleBorderOffset = offset;
                                tempmodel.CreateRaft = raft;
                                tempmodel.NewComp = comp;
                                tempmodel.CreateSupports = supports;
                                tempmodel.SupportAngle = supportangle;
                                tempmodel.RandomizeBoundaries = randomize;
                                tempmodel.NewRetraction = retraction;
                                tempmodel.HatchRetraction = hatch_retraction;
                                tempmodel.FillRetraction = fill_retraction;
                                tempmodel.FillSpacing = fill_spacing;
                                tempmodel.FillMinimum = fill_minimum_length;
                                // ReadSTL may replace this scale when the file's units differ from
                                // the default units.
                                tempmodel.Scale = scale;
                                tempmodel.RotateX = rotateX;
                                tempmodel.RotateY = rotateY;
                                tempmodel.RotateZ = rotateZ;
                                tempmodel.TranslateX = translateX;
                                tempmodel.TranslateY = translateY;
                                tempmodel.CreationFile = true;
                                tempmodel.NumberOfSkins = numberOfSkins;
                                tempmodel.FillDownSpacing = fill_down_spacing;
                                tempmodel.FillDownAngle = fill_down_angle;
                                
                                // Each model receives every key collected so far.
                                foreach (string tempstring in keyvals)
                                {
                                    tempmodel.AddDRM(tempstring);
                                
                                }
                                
                                // newModels keeps file order, with one entry per Model element,
                                // which is also the order of the STL bodies.
                                newModels.Add(tempmodel);
                            }
                        }
                    }
                }
                bool proceed = true;
                // A file with no keys changes nothing here. If the file has keys and the session
                // list is empty, the file's keys are adopted. If the session list has keys,
                // loading goes on only when at least one key is shared, and the session list is
                // narrowed to the shared keys. For example, session A and B with file B and C
                // leaves B, while session A with file C refuses the load.
                if (keyvals.Count > 0)
                {
                    if (listDRMKeyValues.Count > 0)
                    {
                        bool loadPartialDRM = false;
                        foreach (string key in listDRMKeyValues)
                        {
                            foreach (string tempstring in keyvals)
                            {
                                if (key.CompareTo(tempstring) == 0)
                                {
                                    loadPartialDRM = true;
                                    break;
                                }
                            }
                            if (loadPartialDRM)
                                break;
                        }
                        if (loadPartialDRM)
                        {
                            bool found = false;
                            // Runs backwards so that RemoveAt does not shift entries not yet
                            // visited.
                            for (int i = listDRMKeyValues.Count - 1; i >= 0; i--)
                            {
                                found = false;
                                string key = (string)listDRMKeyValues[i];
                                foreach (string tempstring in keyvals)
                                {
                                    if (key.CompareTo(tempstring) == 0)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    listDRMKeyValues.RemoveAt(i);
                            }

                        }
                        else
                        {
                            // A refusal skips every STL body; the stream is still closed below,
                            // and the buttons are re-enabled after the finally block.
                            CloseProgressDlg();
                            EnblAllButtons();
                            DisplayMessageBox("DRM incompatibility. Models not loaded.");
                            proceed = false;
                        }
                    }
                    else
                    {
                        foreach (string tempstring in keyvals)
                        {

                            listDRMKeyValues.Add(tempstring);

                        }                        
                    }
                }
                if (proceed)
                {
                    // Models are read in file order from the shared stream, each ReadSTL (or skip)
                    // consuming one STL body.
                    foreach (Model m in newModels)
                    {
                        // Snapshot of the list size, compared below to see when this model has
                        // been added.
                        int sizeofplatformmodellist = platform.ModelList.Count;
                        if (m == null)
                        {
                            // Step over a skipped model's body: 80-byte header, triangle count,
                            // 50 bytes per triangle.
                            stlsStream.Seek(80, System.IO.SeekOrigin.Current);
                            stlsStream.Read(countBytes, 0, 4);
                            // The triangle count is read unsigned and multiplied as a long, so a
                            // large count cannot overflow int; 1000 triangles skips 50000 bytes.
                            stlsStream.Seek(BitConverter.ToUInt32(countBytes, 0) * 50L, System.IO.SeekOrigin.Current);
                            continue;
                        }
                        // After a successful read, ReadSTL blocks on _autoResetEvent, so it
                        // returns only once that event is signalled. A failed read adds no model
                        // and leaves the stream off the next body, so the rest are not read.
                        if (!ReadSTL(ref stlsStream, m, creationUnits))
                            break;
                        // platform.ModelList grows elsewhere. This poll runs every 500 ms with no
                        // time limit and holds back the next read until this model has been added.
                        while (sizeofplatformmodellist == platform.ModelList.Count)
                            System.Threading.Thread.Sleep(500);
                    }
                    // Closed only after every model has been read; on a failed read, ReadSTL
                    // closes it itself.
                    CloseProgressDlg();
                }

                stlsStream.Close();
            }
            finally
            {
                if (reader != null) ((IDisposable)reader).Dispose();
            }
            // Reached after a normal end or a DRM refusal. The header check returns before this
            // line and calls EnblAllButtons itself, and an exception skips it.
            EnblAllButtons();
        }
   		
        /// <summary>
        /// Writes a .creation file: a 4-byte XML length, the XML, then per model an 80-byte header,
        /// a 4-byte triangle count and 50 bytes per triangle. The result is zero-padded to a
        /// multiple of 8 and enciphered as a whole. Returns 0 on success and 1 if any model failed,
        /// in which case the file is not written, or if the file could not be written.
        /// </summary>
        public int WriteCreation(string filename)
        {
            Triangle T;
            System.IO.BinaryWriter sw = null;
            float[] tempvertices = new float[3];
            float[] transformedvertices = new float[3];
            // Set to 1 on any failure; the file is written only while it stays 0.
            int err = 0;
            // Counts every byte put into stlsStream, which gives both the padding length and the
            // length passed to Encipher.
            int totalSize = 0;

            Byte[] tempArray;
            System.IO.MemoryStream stlsStream = new System.IO.MemoryStream();
            // The header takes 4 bytes plus the XML length.
            totalSize += xmlwriter_creation(ref stlsStream,platform.ModelList.Count);
            foreach (Model model in platform.ModelList)
            {
                // Progress restarts at 0 for each model.
                m_ProgressART = 0;
                try
                {
                    // write header
                    stlsStream.Write(model.m_header, 0, 80);
                    totalSize += 80;
                    // The count is written before the triangles; ReadCreation uses it to skip a
                    // body of 80 + 4 + 50 × count bytes.
                    tempArray = BitConverter.GetBytes(model.m_NumberOfTriangles);
                    stlsStream.Write(tempArray, 0, 4);
                    totalSize += 4;
                    // Calculate normals and send triangles to stl file
                    for (int counter = 0; counter < model.m_NumberOfTriangles; counter++)
                    {
                        // Each vertex is put through the model's CurrentMatrix, so the file holds
                        // placed geometry. For this reason xmlwriter_creation writes identity
                        // transforms.
                        T = new Triangle(model.m_Triangles[counter]);
                        for (int i = 0; i < 3; i++)
                        {
                            tempvertices[0] = T.Vertices[i].x;
                            tempvertices[1] = T.Vertices[i].y;
                            tempvertices[2] = T.Vertices[i].z;
                            model.CurrentMatrix.GetTransformedVertex(tempvertices, transformedvertices);
                            T.Vertices[i].x = transformedvertices[0];
                            T.Vertices[i].y = transformedvertices[1];
                            T.Vertices[i].z = transformedvertices[2];
                        }
                        // The normal is recomputed from the transformed vertices, because a
                        // rotation changes it.
                        T.normal = T.find_normal();
                        tempArray = BitConverter.GetBytes(T.normal.x);
                        stlsStream.Write(tempArray, 0, 4);
                        tempArray = BitConverter.GetBytes(T.normal.y);
                        stlsStream.Write(tempArray, 0, 4);
                        tempArray = BitConverter.GetBytes(T.normal.z);
                        stlsStream.Write(tempArray, 0, 4);
                        for (int counter2 = 0; counter2 < 3; counter2++)
                        {
                            tempArray = BitConverter.GetBytes(T.Vertices[counter2].x);
                            stlsStream.Write(tempArray, 0, 4);
                            tempArray = BitConverter.GetBytes(T.Vertices[counter2].y);
                            stlsStream.Write(tempArray, 0, 4);
                            tempArray = BitConverter.GetBytes(T.Vertices[counter2].z);
                            stlsStream.Write(tempArray, 0, 4);
                        }
                        // Two attribute bytes close the record: 12 bytes for the normal, 36 for
                        // three vertices and 2 here make 50.
                        tempArray = BitConverter.GetBytes(T.attribute);
                        stlsStream.Write(tempArray, 0, 2);
                        totalSize += 50;
                        // Runs from 0 up to (n-1)/n × 100; with 1000 triangles the last value is
                        // 99.9.
                        m_ProgressART = ((double)counter / model.m_NumberOfTriangles) * 100;
                    }
                }
                catch (Exception e)
                {
                    // Once the stream is closed, the first Write for any later model throws into
                    // this same catch, so err stays 1 and no file is written.
                    stlsStream.Close();
                    err = 1;
                }
            
            }
            if (err == 0)
            {
                // Pads to a multiple of 8: 1234 bytes leaves a remainder of 2, so 6 zero bytes are
                // added to reach 1240.
                int mod = totalSize % 8;
                byte[] extra = new byte[1];
                extra[0] = 0;
                if (mod > 0)
                {
                    for (int counter = 0; counter < (8 - mod); counter++)
                    {
                        stlsStream.Write(extra, 0, 1);
                        totalSize++;
                    }
                }
                // ToArray copies the stream contents, so the stream can be closed before the bytes
                // are enciphered.
                Byte[] fileBytes = stlsStream.ToArray();
                stlsStream.Close();
                BlowfishEncrypt.Encipher(fileBytes, totalSize);
                try
                {
                    // FileMode.Create replaces any existing file of the same name.
                    using (sw = new System.IO.BinaryWriter(System.IO.File.Open(filename, System.IO.FileMode.Create)))
                    {
                        sw.Write(fileBytes, 0, totalSize);
                        sw.Close();
                    }
                    // The models count as saved only once the file is written.
                    foreach (Model model in platform.ModelList)
                    {
                        model.ModifiedExtentState = false;
                        model.ModifiedState = false;
                    }
                }
                catch (Exception)
                {
                    // A locked or read-only file or a full disk: this runs on the background
                    // worker, where an escaping exception would end the program.
                    err = 1;
                }
            }
            return err;
        }

        /// <summary>
        /// Builds the XML header in its own stream and appends it to stlsStream behind a 4-byte
        /// length. Its values come from the global configuration and the current print mode, not
        /// from each model. Returns the number of bytes appended.
        /// </summary>
        private int xmlwriter_creation(ref System.IO.MemoryStream stlsStream, int numberOfStls)
        {
            int total = 0;
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = false;
            // With ASCII encoding and no XML declaration, the stream length in bytes is what the
            // prefix records.
            settings.Encoding = System.Text.Encoding.ASCII;
            System.IO.MemoryStream s = new System.IO.MemoryStream();
            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(s, settings);
            // The firmware version written depends on the configured machine.
            string fv = FirmwareVersion;
   
            if (m_Config.@global.Model == MODEL.CUBE2)
                fv = FirmwareVersion2;

            writer.WriteStartDocument();
            writer.WriteStartElement("Cube_Creation");
                writer.WriteElementString("client_version", ClientVersion);
                writer.WriteElementString("firmware_version", fv);
                writer.WriteElementString("default_units", m_Config.@global.DefaultUnits.ToString());
                writer.WriteElementString("default_raft", m_Config.@global.CreateRaft.ToString());
                writer.WriteElementString("default_supports", m_Config.@global.CreateSupports.ToString());
                writer.WriteElementString("default_support_angle", m_Config.@global.SupportAngleDeg.ToString());
                // The codes for machine, fill and material are the inverse of ReadCreation's maps.
                // Any fill other than SemiHollow or SemiSolid writes 0, and any material other
                // than PLA or PLAABS writes 0.
                int cube = 0;
                if (m_Config.@global.Model == MODEL.CUBE2)
                {
                    cube = 1;
                }
                writer.WriteElementString("default_cube", cube.ToString());

                int style = 0;
                if (m_Config.@global.PrintFill == PRINTFILL.SemiHollow)
                {
                    style = 1;
                }
                else if (m_Config.@global.PrintFill == PRINTFILL.SemiSolid)
                {
                    style = 2;
                }
                writer.WriteElementString("default_style", style.ToString());

                int material = 0;
                if (m_Config.@global.Material == MATERIAL.PLA)
                {
                    material = 1;
                }
                else if (m_Config.@global.Material == MATERIAL.PLAABS)
                {
                    material = 2;
                }
                writer.WriteElementString("default_material", material.ToString());


                // Keys are written before any Model, so ReadCreation has all of them when it
                // builds the first model.
                foreach (string s2 in listDRMKeyValues)
                {
                    writer.WriteStartElement("Key");
                    writer.WriteElementString("key_id", s2);
                    writer.WriteEndElement();       

                }


                int ID_COUNT = 0;
            foreach (Model model in platform.ModelList)
            {
                writer.WriteStartElement("Model");
                    // Ids count from 0 in ModelList order.
                    writer.WriteElementString("id", ID_COUNT.ToString());
                    // The full path is stored, but ReadCreation keeps only its file name.
                    writer.WriteElementString("name", model.ModelName);
                    writer.WriteElementString("type", model.ModelType.ToString());
                    writer.WriteElementString("units", m_Config.@global.DefaultUnits.ToString());
                    writer.WriteElementString("override", "False");
                    // Identity transforms, because WriteCreation already bakes each CurrentMatrix
                    // into the triangles.
                    writer.WriteElementString("scale", "1.0");
                    writer.WriteElementString("translateX", "0.0");
                    writer.WriteElementString("translateY", "0.0");
                    writer.WriteElementString("rotateX", "0.0");
                    writer.WriteElementString("rotateY", "0.0");
                    writer.WriteElementString("rotateZ", "0.0");
                    // Every model gets the same current print-mode and global settings, and
                    // override is always False.
                    writer.WriteElementString("layer_thickness", m_Config.CurrentPrintMode.CUBE_LAYER_THICKNESS.ToString());
                    writer.WriteElementString("supports", m_Config.@global.CreateSupports.ToString());
                    writer.WriteElementString("support_angle", m_Config.@global.SupportAngleDeg.ToString());
                    writer.WriteElementString("raft", m_Config.@global.CreateRaft.ToString());
                    writer.WriteElementString("randomize", m_Config.CurrentPrintMode.RandomizePolylists.ToString());
                    writer.WriteElementString("compensation", m_Config.CurrentPrintMode.LineWidthCompensation.ToString());
                    writer.WriteElementString("boundaries", m_Config.CurrentPrintMode.MultipleBoundaries.ToString());
                    writer.WriteElementString("new_comp", m_Config.@global.NewComp.ToString());
                    writer.WriteElementString("numberOfSkins", m_Config.CurrentPrintMode.NumberOfSkins.ToString());
                    writer.WriteElementString("offset", m_Config.CurrentPrintMode.MultipleBoundersOffset.ToString());
                    writer.WriteElementString("retraction", m_Config.CurrentPrintMode.CUBE_NEW_RETRACTION.ToString());
                    writer.WriteElementString("hatch_retraction", m_Config.CurrentPrintMode.CUBE_HATCH_RETRACTION.ToString());
                    writer.WriteElementString("fill_retraction", m_Config.CurrentPrintMode.CUBE_FILL_RETRACTION.ToString());
                    writer.WriteElementString("fill_spacing", m_Config.CurrentPrintMode.CUBE_FILL_SPACING.ToString());
                    writer.WriteElementString("fill_down_spacing", m_Config.CurrentPrintMode.CUBE_FILL_DOWN_SPACING.ToString());
                    writer.WriteElementString("fill_down_angle", m_Config.CurrentPrintMode.CUBE_FILL_DOWN_ANGLE.ToString());
                    writer.WriteElementString("fill_minimum", m_Config.CurrentPrintMode.CUBE_MIN_FILL_VECTOR.ToString());
                writer.WriteEndElement(); // Model
                ID_COUNT++; // models id
            }
            writer.WriteEndElement(); // Cube_Creation
            writer.WriteEndDocument();
            writer.Flush(); writer.Close();
            s.Seek(0, System.IO.SeekOrigin.Begin);
            // (int)s.Length is written as 4 bytes and read back with BitConverter.ToInt32 in
            // ReadCreation.
            byte[] headercount = BitConverter.GetBytes((int)s.Length);
            stlsStream.Write(headercount, 0, 4);
            total = 4;
            for (int cntr = 0; cntr < (int)s.Length; cntr++)
            {
                // The 4-byte array is reused as a one-byte buffer, copying the XML byte by byte
                // after the prefix.
                headercount[0] = (byte)s.ReadByte();
                stlsStream.Write(headercount, 0, 1);

            }
            // For example, a 1500-byte XML gives a total of 1504.
            total += (int)s.Length;
            s.Close();
            return total;

        }
        /// <summary>
        /// Routes the chosen file by extension, compared case-insensitively. A .cube file loads
        /// only on an empty platform, a .creation file always goes to ReadCreation, and any other
        /// file is read as an STL unless a model with the same full path is already loaded. Each
        /// load replaces the progress dialog and runs on m_BackgrndThread.
        /// </summary>
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".stl"; // Default file extension
            dlg.FileName = "STL Files";
            dlg.Filter = "STL Files (*.stl)|*.stl|CUBE Files (*.cube)|*.cube|Creation Models (.creation)|*.creation"; // Filter files by extension
            DLGMessageBox dlgMessageBox; 
            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process message box results
            if (result == true)
            {
                // Open document
                string filename = dlg.FileName;
                string extension = System.IO.Path.GetExtension(filename);
                if (string.Compare(extension, ".cube", true) == 0)
                {
                    // A .cube file is refused while any model is loaded.
                    if (platform.ModelList.Count == 0)
                    {
                        CubeReadButtonDisable();
                        this.m_Progress = PROGRESS.ReadCube;
                        CloseProgressDlg();
                        this.m_DLGProgress = new DLGProgress(true);
                        this.m_DLGProgress.Owner = this;
                        this.m_DLGProgress.Show();
                        ClearProgress();
                        this.m_BackgrndThread.Launch(LoadCubeFile, dlg.FileName, "ReadCube");
                    }
                    else
                    {
                        dlgMessageBox = new DLGMessageBox(MessageBoxButton.OK);
                        dlgMessageBox._ShowDialog(this, "Please Unload models before loading Cube file.");
                        
                    }
                }
                 else if (string.Compare(extension, ".creation", true) == 0)
                 {
                    // No duplicate check happens here; ReadCreation checks each model against the
                    // loaded ones itself.
                    STLReadButtonDisable();
                    this.m_Progress = PROGRESS.ReadCreation;
                    CloseProgressDlg();
                    this.m_DLGProgress = new DLGProgress(true);
                    this.m_DLGProgress.Owner = this;
                    this.m_DLGProgress.Show();
                    ClearProgress();
                    this.m_BackgrndThread.Launch(ReadCreation, dlg.FileName, "ReadCreation");
                 }
                else
                {
                    STLReadButtonDisable();

                    // The duplicate test compares the full path with ModelName, case-sensitively.
                    foreach (Model model in platform.ModelList)
                        if (dlg.FileName == model.ModelName)
                        {
                            dlgMessageBox = new DLGMessageBox(MessageBoxButton.OK);
                            // Keeps the text after the last backslash, so C:\a\b.stl gives b.stl;
                            // a path with no backslash is kept whole.
                            filename = filename.Substring(filename.LastIndexOf("\\") + 1);
                            dlgMessageBox._ShowDialog(this, "\"" + filename + "\"\r is already loaded.");
                            // The buttons disabled above are re-enabled here, because no
                            // background load is started.
                            EnblAllButtons();
                            return;
                        }

                    this.m_Progress = PROGRESS.ReadSTL;
                    CloseProgressDlg();
                    this.m_DLGProgress = new DLGProgress(true);
                    this.m_DLGProgress.Owner = this;
                    this.m_DLGProgress.Show();
                    ClearProgress();
                    this.m_BackgrndThread.Launch(ReadSTL, dlg.FileName, "ReadSTL");
                 }
            
            }
            
        }
        /// <summary>
        /// Drops the last extension and adds "_norvirex.stl"; for example, "D:\p\part.stl" gives
        /// "D:\p\part_norvirex.stl". A path with no dot makes Substring throw.
        /// </summary>
        private string WorkFileName(string filename)
        {
            int dotIndex = filename.LastIndexOf(".");
            string tempString = filename.Substring(0, dotIndex);
            tempString += "_norvirex.stl";
            return tempString;
        }

        /// <summary>
        /// Reads one binary STL from the stream's current position, then rescales it if the
        /// creation file's units differ from the default units. Returns false when the STL could
        /// not be read.
        /// </summary>
        private bool ReadSTL(ref System.IO.MemoryStream stlsStream, Model model, Units units)
        {
            // The body is read from the stream's current position, and ReadCreation relies on that
            // position to reach the next body.
            string status = model.ReadBinarySTL(ref stlsStream);
            if (status != "OK")
            {
                DisplayMessageBox("Failed reading model:\r\""+m_CurrentModelName + "\"\rError: " + status);
                ClearProgress();
                CloseProgressDlg();
                EnblAllButtons();
                return false;
            }
            // ModelUnits becomes the default units, whatever units the creation file gave.
            model.ModelUnits = m_Config.@global.DefaultUnits;
            if (m_Config.@global.DefaultUnits != units)
            {
                // When the units differ, an inch file loaded under MM is scaled by IN_MM and an MM
                // file loaded under inches by 1/IN_MM. This replaces the scale read from the XML.
                if (m_Config.@global.DefaultUnits == Units.MM)
                    model.Scale = model.IN_MM;
                else
                    model.Scale = (1 / model.IN_MM);

            }
            CompleteReadSTL(model, false);

            _autoResetEvent.WaitOne();
            return true;
        }
    }
}
