/*
 * Draws the scene in an OpenGL control and turns pointer drags into view changes. Zoom and pan
 * resize or shift the orthographic view volume. Rotation only records an angle and axis and sets
 * FreeRotateFlag; the next SetupViewingTransform call applies that rotation once to the view
 * matrix. Each frame, OpenGLControl_OpenGLDraw sets up the viewport, projection and view, then
 * draws the platform, number models, cube and models, using model display lists that
 * CreateDisplayList compiles. Picking runs DrawModels in GL_SELECT mode, where each model's ID
 * becomes its hit name, and autoPartPlacement lays models out in rows on the platform.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using SharpGL;
using SharpGL.SceneGraph;
using System.Drawing.Imaging;
using CubeInterface;

namespace Norvirex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Zooms by the vertical distance dragged since the last call. Dragging down gives a scale
        /// above 1, which shrinks the view volume (zoom in). Dragging up gives the reciprocal
        /// factor, which grows it. The volume's centre stays fixed because each bound moves by half
        /// the change.
        /// </summary>
        void ViewZoom(System.Windows.Point point)
        {
            double scale;

            // With my_cy 500 and a 50 px drag down, scale is 1 + 50/500 = 1.1. A 50 px drag up
            // gives 1/1.1, about 0.909.
            if (point.Y > m_SelectedPoint.Y)
                scale = 1.0 + ((float)(point.Y - m_SelectedPoint.Y) / my_cy);
            else
                scale = 1.0 / (1.0 + ((float)(m_SelectedPoint.Y - point.Y) / my_cy));

            // With scale 1.1 and a width of 200, deltax is 20. The left bound rises by 10 and the
            // right bound falls by 10, so the width becomes 180. With scale 0.909, deltax is about
            // -18.2 and the width grows to about 218.2.
            double deltax = (scale - 1.0) * (ViewVol[1] - ViewVol[0]);
            double deltay = (scale - 1.0) * (ViewVol[3] - ViewVol[2]);

            ViewVol[0] = ViewVol[0] + (deltax / 2.0);
            ViewVol[1] = ViewVol[1] - (deltax / 2.0);
            ViewVol[2] = ViewVol[2] + (deltay / 2.0);
            ViewVol[3] = ViewVol[3] - (deltay / 2.0);

            // Storing the current point makes the next call measure only the new increment of the
            // drag.
            m_SelectedPoint.X = point.X;
            m_SelectedPoint.Y = point.Y;

        }

        /// <summary>
        /// Shifts all four bounds by the same amount, so the view moves but its size does not
        /// change.
        /// </summary>
        void ViewPan(System.Windows.Point point)
        {
            // Gives world units per pixel. A width of 200 over 400 px is 0.5, so a 10 px drag
            // right gives deltax 5. All x bounds then drop by 5 and the content follows the
            // cursor.
            m_RatioInX = (float)(ViewVolume[1] - ViewVolume[0]) / my_cx;
            m_RatioInY = (float)(ViewVolume[3] - ViewVolume[2]) / my_cy;

            float deltax = (float)(point.X - m_SelectedPoint.X) * m_RatioInX;
            // The sign is flipped because screen Y grows downward while view Y grows upward.
            float deltay = -(float)(point.Y - m_SelectedPoint.Y) * m_RatioInY;

            ViewVol[0] = ViewVol[0] - deltax;
            ViewVol[1] = ViewVol[1] - deltax;
            ViewVol[2] = ViewVol[2] - deltay;
            ViewVol[3] = ViewVol[3] - deltay;

            m_SelectedPoint.X = point.X;
            m_SelectedPoint.Y = point.Y;

            return;
        }


        /// <summary>
        /// Works as a trackball. The previous point and the current point are lifted onto a sphere
        /// centred on the projected work-volume centre. The rotation axis is their cross product,
        /// mapped back through IViewMatrix, and the angle comes from the chord between them. The
        /// result is only stored in m_angle and m_rotate_axis; SetupViewingTransform applies it.
        /// </summary>
        void ViewRotate(System.Windows.Point point)
        {
            // Setting FreeRotateFlag makes the next SetupViewingTransform consume this rotation.
            CurrentView = View.FreeView;
            FreeRotateFlag = 1;

            float[] v1 = new float[ 3 ], v2 = new float[ 3 ], vd = new float[ 3 ], vt = new float[ 3 ];
            int[] V = new int[ 2 ];

            float lenv1;
            float rad = 10, Wx = 0, Wy = 0;

            // With no movement, the angle is set to zero and the axis to a placeholder unit X, so
            // applying it leaves the view unchanged.
            if (( Math.Abs(m_SelectedPoint.X - point.X) == 0 ) && ( Math.Abs(m_SelectedPoint.Y - point.Y) == 0 ))
            {
                m_angle = 0.0;
                m_rotate_axis[0] = 1.0;
                m_rotate_axis[1] = 0.0;
                m_rotate_axis[2] = 0.0;
            }
            else
            {
                m_RatioInX = (float)(ViewVolume[1] - ViewVolume[0]) / my_cx;
                m_RatioInY = (float)(ViewVolume[3] - ViewVolume[2]) / my_cy;

                // The sphere radius is half the diagonal of the work volume. A 200 x 100 x 200
                // volume has a diagonal of 300, so rad is 150.
                float dx = platform.WithWorkVolumeMax[0] - platform.WithWorkVolumeMin[0];
                float dy = platform.WithWorkVolumeMax[1] - platform.WithWorkVolumeMin[1];
                float dz = platform.WithWorkVolumeMax[2] - platform.WithWorkVolumeMin[2];

                rad = (float)(Math.Sqrt(dx * dx + dy * dy + dz * dz) / 2.0);
                // Rows 0 and 1 of ViewMatrix, including the translation column, give the eye-space
                // x and y of the work-volume centre.
                Wx = (float)(ViewMatrix[0, 0] * platform.WithWorkVolumeCenter[0] + ViewMatrix[0, 1] * platform.WithWorkVolumeCenter[1] + ViewMatrix[0, 2] * platform.WithWorkVolumeCenter[2] + ViewMatrix[0, 3]);
                Wy = (float)(ViewMatrix[1, 0] * platform.WithWorkVolumeCenter[0] + ViewMatrix[1, 1] * platform.WithWorkVolumeCenter[1] + ViewMatrix[1, 2] * platform.WithWorkVolumeCenter[2] + ViewMatrix[1, 3]);

                // Converts that eye point to pixels: the window centre plus its offset from the
                // view-volume centre, scaled by pixels per unit. The y term uses + because pixel
                // rows run downward.
                V[0] = (int)(my_cx / 2.0 - (my_cx / (ViewVolume[1] - ViewVolume[0])) * ((ViewVolume[1] + ViewVolume[0]) / 2.0 - Wx));
                V[1] = (int)(my_cy / 2.0 + (my_cy / (ViewVolume[3] - ViewVolume[2])) * ((ViewVolume[3] + ViewVolume[2]) / 2.0 - Wy));

                // Gives the eye-space offset of the previous pointer position from the projected
                // centre.
                v1[0] = m_RatioInX * (float)(m_SelectedPoint.X - V[0]);     // x component in eye coordinates
                v1[1] = -m_RatioInY * (float)(m_SelectedPoint.Y - V[1]);    // y component in eye coordinates

                lenv1 = (float)Math.Sqrt(v1[0] * v1[0] + v1[1] * v1[1]);

                // If the pointer is more than two radii out, the sphere is enlarged from lenv1 so
                // the point still falls in the usable region.
                if (lenv1 > 2 * rad)
                    rad = (float)(lenv1 / M_SQRT1_2);

                // choose a point on the unit sphere
                if (lenv1 < rad * M_SQRT1_2)
                {
                    // Inside the threshold the point lies on the sphere. With rad 10 and lenv1 6,
                    // z is sqrt(100 - 36) = 8.
                    v1[2] = (float)(Math.Sqrt(rad * rad - lenv1 * lenv1));
                }
                else
                {
                    // Outside the threshold, z falls off as 1/lenv1 on a hyperbolic sheet rather
                    // than reaching zero at the sphere's rim.
                    float tmp;
                    tmp = rad / M_SQRT2;
                    v1[2] = tmp * tmp / lenv1;
                }

                // Builds the same lifted vector for the current pointer position, using the
                // possibly enlarged rad.
                v2[0] = m_RatioInX * (float)(point.X - V[0]);
                v2[1] = -m_RatioInY * (float)(point.Y - V[1]);

                lenv1 = (float)Math.Sqrt(v2[0] * v2[0] + v2[1] * v2[1]);

                // choose a point on the unit sphere
                if (lenv1 < rad * M_SQRT1_2)
                    v2[2] = (float)(Math.Sqrt(rad * rad - lenv1 * lenv1));
                else
                {
                    float tmp;
                    tmp = rad / M_SQRT2;
                    v2[2] = tmp * tmp / lenv1;
                }

                // vd is the chord from the old sphere point to the new one.
                vd[0] = v2[0] - v1[0];
                vd[1] = v2[1] - v1[1];
                vd[2] = v2[2] - v1[2];

                // rotation axis
                m_rotate_axis[0] = (v1[1] * vd[2] - vd[1] * v1[2]);
                m_rotate_axis[1] = (-v1[0] * vd[2] + vd[0] * v1[2]);
                m_rotate_axis[2] = (v1[0] * vd[1] - vd[0] * v1[1]);

                // Copied out first because the loop below overwrites m_rotate_axis while it still
                // reads every component.
                vt[0] = (float)m_rotate_axis[0];
                vt[1] = (float)m_rotate_axis[1];
                vt[2] = (float)m_rotate_axis[2];

                // Only the upper 3x3 part of IViewMatrix is used. This rotates the eye-space axis
                // into model space with no translation.
                for (int i = 0; i < 3; i++)
                {
                    m_rotate_axis[i] = (float)(IViewMatrix[i, 0] * vt[0] + IViewMatrix[i, 1] * vt[1] + IViewMatrix[i, 2] * vt[2]);
                }

                // Compute amount of rotation by assuing theta is small
                // We then go from the normalized distance to radians
                lenv1 = (float)Math.Sqrt(vd[0] * vd[0] + vd[1] * vd[1] + vd[2] * vd[2]) / (2.0f * rad);
                // A fast drag can put the points more than 2·rad apart; past 1 Asin gives NaN.
                if (lenv1 > 1.0f)
                    lenv1 = 1.0f;
                // The angle is 2·asin(chord / 2rad) in degrees. A chord equal to rad gives 2·30 =
                // 60 degrees.
                m_angle = (float)(2.0 * Math.Asin(lenv1) * 180.0 / M_PI);
                // The multiplier makes that 60-degree example 300 degrees, so small drags turn the
                // view a lot.
                m_angle *= 5;
            }

            // The current point becomes the start of the next drag segment.
            m_SelectedPoint.X = point.X;
            m_SelectedPoint.Y = point.Y;
        }

        /// <summary>
        /// When a rotation is pending, it is folded into the view matrix about a pivot. The pivot
        /// is the centre of all parts if any exist, otherwise the work-volume centre. The rotation
        /// call is placed between opposite translations by that pivot, and this order must be kept.
        /// Clearing FreeRotateFlag means the recorded rotation is consumed by one draw only. The
        /// method then loads ViewMatrix as the modelview.
        /// </summary>
        public void SetupViewingTransform()
        {
            if (FreeRotateFlag == 1)
            {
                float centerX, centerY, centerZ;

                if (m_bPartExisting)
                {
                    centerX = platform.AllPartsCenter[0];
                    centerY = platform.AllPartsCenter[1];
                    centerZ = platform.AllPartsCenter[2];
                }
                else
                {
                    // use cube center
                    centerX = platform.WithWorkVolumeCenter[0];
                    centerY = platform.WithWorkVolumeCenter[1];
                    centerZ = platform.WithWorkVolumeCenter[2];
                }

                InvGlTranslate(centerX, centerY, centerZ);
                InvGlRotate(m_angle, m_rotate_axis[0], m_rotate_axis[1], m_rotate_axis[2]);
                InvGlTranslate(-centerX, -centerY, -centerZ);

                // Light placement is updated right after the view rotation changes.
                AdjustLightPos();
                FreeRotateFlag = 0;
            }

            // LoadMatrix expects column-major order, so element (i, j) goes to index i + 4j. For
            // example, ViewMatrix[0,3], the x translation, lands at index 12.
            double[] view_matrix = new double[ 16 ];

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    view_matrix[i + j * 4] = ViewMatrix[i, j];
                }
            }

            gl.LoadMatrix(view_matrix);
        }


        /// <summary>
        /// Frees the model's consecutive list range, inclusive. Start 5 and end 7 free 3 lists. A
        /// zero start or end means nothing was allocated, so the call is skipped.
        /// </summary>
        void DeleteDisplayList(Model model)
        {
            if ((model.StartDisplayList > 0) && (model.EndDisplayList > 0))
                gl.DeleteLists(model.StartDisplayList, (int)(model.EndDisplayList - model.StartDisplayList) + 1);
        }

        // this will obtain a valid DLNum for use in NewList
        public uint DisplayList
        {
            // Holds the highest list number handed out so far. CreateDisplayList increments it to
            // get the next free number.
            get
            {
                return displayListNumber;
            }
            set
            {
                displayListNumber = value;
            }
        }

        /// <summary>
        /// Compiles the triangles into consecutive display lists of DISPLAY_LIST_SIZE triangles
        /// each. With a chunk size of 1000, 2500 triangles and a counter at 10, the lists are 11,
        /// 12 and 13. End becomes 13 and the counter becomes 13. With no triangles, no list is
        /// compiled and End is Start - 1, so draw loops from Start to End do nothing.
        /// </summary>
        void CreateDisplayList(Model model)
        {
            DisplayList++;
            uint model_dl = DisplayList;

            // This must run before StartDisplayList is overwritten, or the model's old range could
            // not be found and freed.
            DeleteDisplayList(model);

            model.StartDisplayList = model_dl;

            for (int i = 0; i < model.Triangles.Length; i++)
            {
                // Each chunk opens its own list and its own GL_TRIANGLES batch.
                if (( i % DISPLAY_LIST_SIZE ) == 0)
                {
                    gl.NewList(model_dl, OpenGL.GL_COMPILE);
                    gl.Begin(OpenGL.GL_TRIANGLES);
                }

                // Specify the triangle's normal
                // Specify the triangle's vertices
                gl.Normal(model.Triangles[i].normal.x, model.Triangles[i].normal.y, model.Triangles[i].normal.z);

                for (int j = 0; j < 3; j++)
                {
                    gl.Vertex(model.Triangles[i].Vertices[j].x, model.Triangles[i].Vertices[j].y, model.Triangles[i].Vertices[j].z);
                }

                // A list is also closed at the last triangle, so a partial final chunk is ended
                // properly.
                if (((i % DISPLAY_LIST_SIZE) == (DISPLAY_LIST_SIZE - 1)) || (i == (model.Triangles.Length - 1)))
                {
                    gl.End();
                    gl.EndList();
                    model_dl++;
                }
            }

            // The counter is left at the last list used, so the next increment gives a fresh
            // number.
            model.EndDisplayList = model_dl - 1;
            DisplayList = model.EndDisplayList;
        }


        /// <summary>
        /// Walks the GL selection records. Each record holds a name count, a minimum depth, a
        /// maximum depth, then the names. The method keeps the first name of the record with the
        /// smallest minimum depth, which is the nearest part. With records (1, 300, 400, 7) and (1,
        /// 200, 500, 9), it returns 9. Because the test uses &lt;=, a later record with equal depth
        /// wins. It returns 0 if no record is kept.
        /// </summary>
        int ProcessHits(int hits, uint[] selectBuf)
        {
            int i, names;
            uint zMin;
            uint ptr = 0;

            int partSelected = 0;

            zMin = UInt32.MaxValue;

            for (i = 0; i < hits; i++)
            {
                names = (int)selectBuf[ptr];
                ptr += 1;

                uint z1 = selectBuf[ptr];
                ptr += 1;

                uint z2 = selectBuf[ptr];
                ptr += 1;

                int partID = (int)selectBuf[ptr];
                // The first name has already been read, so moving by the name count lands on the
                // next record's header.
                ptr += (uint)names;

                if (z1 <= zMin)
                {
                    zMin = z1;
                    partSelected = partID;
                }
            }

            return ( partSelected );
        }

        /// <summary>
        /// Renders the models in selection mode through a 5x5-pixel pick region around the point
        /// and returns the nearest model's ID, or 0 for none.
        /// </summary>
        int PickPart(System.Windows.Point point)
        {
            uint[] selectBuf = new uint[4096];

            // compute mouse coords

            m_SelectedPoint.X = point.X;
            m_SelectedPoint.Y = point.Y;

            int[] viewport = new int[4];
            gl.GetInteger(OpenGL.GL_VIEWPORT, viewport);

            // The select buffer must be set before GL_SELECT is entered.
            gl.SelectBuffer(4096, selectBuf);

            gl.RenderMode(OpenGL.GL_SELECT);
            gl.InitNames();

            // A name is pushed so that LoadName in DrawModels has a stack entry to replace.
            gl.PushName(0);

            gl.MatrixMode(OpenGL.GL_PROJECTION);
            gl.LoadIdentity();

            // GL window coordinates start at the bottom, so the pointer Y is flipped using the
            // viewport height.
            gl.PickMatrix(point.X, viewport[3] - point.Y, 5.0, 5.0, viewport);
            // The same orthographic volume as the normal view is used, so hits match what is on
            // screen.
            gl.Ortho(ViewVolume[0], ViewVolume[1], ViewVolume[2], ViewVolume[3], ViewVolume[4], ViewVolume[5]);

            DrawModels(OpenGL.GL_SELECT, DPYTYPE.Shaded);

            // Switching back to GL_RENDER returns the hit count. A negative count means the buffer
            // overflowed, and the hits >= 1 test then gives 0.
            int hits = gl.RenderMode(OpenGL.GL_RENDER);

            int partSelected = 0;

            if (hits >= 1)
            {
                partSelected = ProcessHits(hits, selectBuf);
            }

            return partSelected;
        }

        /// <summary>
        /// Draws the cube's display lists as unlit outlines, and only once the cube is loaded.
        /// </summary>
        public void DrawCube()
        {
            uint i;

            if (CubeLoaded == false)
            {
                return;
            }

            gl.Disable(OpenGL.GL_LIGHTING);
            gl.Disable(OpenGL.GL_LIGHT0);
            gl.PolygonMode(OpenGL.GL_FRONT, OpenGL.GL_LINE);
            gl.PolygonMode(OpenGL.GL_BACK, OpenGL.GL_LINE);

            // drawing the cube
            gl.MatrixMode(OpenGL.GL_MODELVIEW);
            gl.PushMatrix();
            gl.PointSize(1.0f);

            for (i = CubeStartDisplayList; i <= CubeEndDisplayList; i++)
            {
                gl.PushMatrix();
                gl.CallList(i);
                gl.PopMatrix();
            }

            gl.PopMatrix();
        }

        /// <summary>
        /// Draws each number model filled and lit in its colour. Each list is multiplied by the
        /// model's CurrentMatrix inside a push/pop pair, so transforms do not build up across lists
        /// or models.
        /// </summary>
        public void DrawNumbers()
        {
            gl.Light(OpenGL.GL_LIGHT0, OpenGL.GL_AMBIENT, m_ambientLight0);
            gl.Light(OpenGL.GL_LIGHT0, OpenGL.GL_DIFFUSE, m_diffuseLight0);

            double[] matrix = new double[16];
            gl.MatrixMode(OpenGL.GL_MODELVIEW);
            gl.PushMatrix();
            foreach (Model model in platform.NumbersList)
            {
                gl.Enable(OpenGL.GL_LIGHTING);
                gl.Enable(OpenGL.GL_LIGHT0);
                gl.PolygonMode(OpenGL.GL_FRONT, OpenGL.GL_FILL);
                gl.PolygonMode(OpenGL.GL_BACK, OpenGL.GL_FILL);

                gl.Material(OpenGL.GL_FRONT, OpenGL.GL_AMBIENT_AND_DIFFUSE, model.ModelColor);

                for (uint i = model.StartDisplayList; i <= model.EndDisplayList; i++)
                {
                    gl.PushMatrix();

                    // save off model matrix
                    ModelMatrix model_matrix = model.CurrentMatrix;

                    for (int j = 0; j < 4; j++)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            // This is the same column-major conversion as in
                            // SetupViewingTransform.
                            matrix[j + k * 4] = model_matrix.matrixData[j, k];
                        }
                    }
                    gl.MultMatrix(matrix);
                    gl.CallList(i);
                    gl.PopMatrix();
                }
            }
            gl.PopMatrix();
        }

        /// <summary>
        /// Draws only STL models. In GL_SELECT mode each model's ID is loaded as the current name,
        /// which ProcessHits then returns. Wireframe and Points both draw every triangle vertex as
        /// a separate unlit point, so shared vertices are drawn more than once. Shaded calls the
        /// model's lists with its matrix and its selected or normal material. Any other display
        /// type draws nothing.
        /// </summary>
        public void DrawModels(uint drawMode, DPYTYPE displayType)
        {
            gl.Light(OpenGL.GL_LIGHT0, OpenGL.GL_AMBIENT, m_ambientLight0);
            gl.Light(OpenGL.GL_LIGHT0, OpenGL.GL_DIFFUSE, m_diffuseLight0);

            double[] matrix = new double[16];
            gl.MatrixMode(OpenGL.GL_MODELVIEW);
            gl.PushMatrix();
            foreach (Model model in platform.ModelList)
            {
                if (model.ModelType == MODEL_TYPE.STL)
                {
                    if (drawMode == OpenGL.GL_SELECT)
                    {
                        gl.LoadName((uint)model.ModelID);
                    }
                    switch (displayType)
                    {
                        case DPYTYPE.Wireframe:
                        case DPYTYPE.Points:
                            gl.Disable(OpenGL.GL_LIGHTING);
                            gl.Disable(OpenGL.GL_LIGHT0);
                            gl.PolygonMode(OpenGL.GL_FRONT, OpenGL.GL_LINE);
                            gl.PolygonMode(OpenGL.GL_BACK, OpenGL.GL_LINE);

                            gl.PointSize(1.0f);
                            gl.Color(m_SelectedColor);

                            // Inside the switch, continue moves straight on to the next model in
                            // the foreach.
                            if (model.Triangles == null)
                            {
                                continue;
                            }
                            for (int i = 0; i < model.Triangles.Length; i++)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    gl.Begin(OpenGL.GL_POINTS);
                                    gl.Vertex(model.Triangles[i].Vertices[j].x, model.Triangles[i].Vertices[j].y, model.Triangles[i].Vertices[j].z);
                                    gl.End();
                                }
                            }
                            break;

                        case DPYTYPE.Shaded:
                            // drawing the shaded model
                            gl.Enable(OpenGL.GL_LIGHTING);
                            gl.Enable(OpenGL.GL_LIGHT0);
                            gl.PolygonMode(OpenGL.GL_FRONT, OpenGL.GL_FILL);
                            gl.PolygonMode(OpenGL.GL_BACK, OpenGL.GL_FILL);

                            // A selected model uses its select colour, which is how a pick made
                            // through PickPart shows up.
                            if (model.Selected == true)
                            {
                                gl.Material(OpenGL.GL_FRONT, OpenGL.GL_AMBIENT_AND_DIFFUSE, model.ModelSelectColor);
                            }
                            else
                            {
                                gl.Material(OpenGL.GL_FRONT, OpenGL.GL_AMBIENT_AND_DIFFUSE, model.ModelColor);
                            }

                            for (uint i = model.StartDisplayList; i <= model.EndDisplayList; i++)
                            {
                                gl.PushMatrix();

                                // save off model matrix
                                ModelMatrix model_matrix = model.CurrentMatrix;

                                for (int j = 0; j < 4; j++)
                                {
                                    for (int k = 0; k < 4; k++)
                                    {
                                        matrix[j + k * 4] = model_matrix.matrixData[j, k];
                                    }
                                }
                                gl.MultMatrix(matrix);
                                gl.CallList(i);
                                gl.PopMatrix();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            gl.PopMatrix();
        }

        /// <summary>
        /// Runs once per frame. It records the control size in my_cx and my_cy, which the zoom, pan
        /// and rotate code reads. It sets up the projection and view, draws everything, and makes
        /// the version check only on the first pass.
        /// </summary>
        private void OpenGLControl_OpenGLDraw(object sender, OpenGLEventArgs args)
        {
            my_cx = gl.RenderContextProvider.Width;
            my_cy = gl.RenderContextProvider.Height;

            platform.ComputeAllTheExtents();
            // Free rotation pivots around the parts while there are any (SetupViewingTransform).
            m_bPartExisting = (platform.ModelList.Count > 0);

            // Clear the color and depth buffers.
            gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);

            SolidColorBrush selectedBrush = MainBorder.Background as SolidColorBrush;

            // The clear colour is set after Clear, so the border colour takes effect on the
            // following frame's clear.
            gl.ClearColor(selectedBrush.Color.R / 255.0f, selectedBrush.Color.G / 255.0f, selectedBrush.Color.B / 255.0f, 0);

            if (ActionMode == Action.TrackBall)
            {
                CurrentView = View.FreeView;
            }

            // An unset view defaults to isometric on the first draw.
            if (CurrentView == default(View))
            {
                CurrentView = View.IsometricView;
                isoView();
            }

            // Setup the viewport transformation

            SetupViewport(my_cx, my_cy);

            // Setup the frustum transformation

            gl.MatrixMode(OpenGL.GL_PROJECTION);
            gl.LoadIdentity();
            SetupViewingFrustum();
            
            gl.MatrixMode(OpenGL.GL_MODELVIEW);
            gl.LoadIdentity();
            // The modelview is reset to identity first, because SetupViewingTransform replaces it
            // with a full LoadMatrix.
            SetupViewingTransform();

            gl.Disable(OpenGL.GL_LIGHTING);

            // Draw the platform
            DrawPlatform();
            DrawNumbers();

            DrawCube();

            // ModelList is also filled by the loader thread started in
            // OpenGLControl_OpenGLInitialized, so drawing it is done while holding this lock.
            ModelListLock.WaitOne();
            // Draw the drawing using shading
            DrawModels(OpenGL.GL_RENDER, DPYTYPE.Shaded);
            ModelListLock.Release();

            // Flush OpenGL
            gl.Flush();
            gl.Finish();
            // This runs at most once. A remote version that does not parse as System.Version is
            // not offered.
            if (checkClientVersion == true)
            {

                if (ClientVersionLatest.Length > 0)
                {
                    Version remoteVersion;
                    // ClientVersion must parse as a System.Version, because this constructor
                    // throws otherwise.
                    Version localVersion = new System.Version(ClientVersion);
                    if (Version.TryParse(ClientVersionLatest, out remoteVersion) && remoteVersion > localVersion)
                    {
                        DisplayMessageBox("Version: " + ClientVersionLatest + " is available on Norvirex.com");
                    }
                }
                checkClientVersion = false;
            }
        }

        
        /// <summary>
        /// Stores the GL object that every other method here uses and turns on depth testing. If
        /// there are command-line paths, it loads them as models on a separate STA thread.
        /// </summary>
        private void OpenGLControl_OpenGLInitialized(object sender, OpenGLEventArgs args)
        {
            gl = args.OpenGL;

            args.OpenGL.Enable(OpenGL.GL_DEPTH_TEST);
            ReadNumbers(5);

            if (CommandLineArgs != null)
            {
                LoadMultipleModels.Clear();
                for (int i=0; i<CommandLineArgs.Count(); i++)
                {
                    LoadMultipleModels.Add(CommandLineArgs[i]);
                }
                if (LoadMultipleModels.Count > 0)
                {
                    System.Threading.Thread thread = new System.Threading.Thread(LoadModels);
                    thread.SetApartmentState(System.Threading.ApartmentState.STA);
                    thread.Start();
                    // The 100 ms sleep happens only when the thread already reports not alive
                    // right after Start.
                    if (thread.IsAlive == false)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                }
            }
        }

        /// <summary>
        /// Sets a perspective projection from the control's aspect ratio. The draw handler reloads
        /// the projection every frame, so this one is replaced before the scene is drawn.
        /// </summary>
        private void OpenGLControl_Resized(object sender, OpenGLEventArgs args)
        {
            //  Get the OpenGL object.
            OpenGL gl = args.OpenGL;

            //  Load the identity matrix.
            gl.MatrixMode(OpenGL.GL_PROJECTION);
            gl.LoadIdentity();

            //  Create a perspective transformation.
            gl.Perspective(45.0f, (float)gl.RenderContextProvider.Width / (float)gl.RenderContextProvider.Height, 0.1f, 100.0f);
            // Set the modelview matrix.
            gl.MatrixMode(OpenGL.GL_MODELVIEW);
        }

        /// <summary>
        /// Places models left to right in rows across the platform's X extent, using the tallest Y
        /// extent as the row pitch. It then moves the whole group so its bounding box is centred on
        /// the platform.
        /// </summary>
        private void autoPartPlacement(float xSpacing, float ySpacing)
        {
            float xOnPlatform = 0;
            float yOnPlatform = 0;
            // find out the max thinkness
            float max_height = -1.0e30f;

            foreach (Model m in platform.ModelList)
            {
                if ((m.MaxExtents[1] - m.MinExtents[1]) > max_height)
                {
                    max_height = (m.MaxExtents[1] - m.MinExtents[1]);
                }
            }

            foreach (Model m in platform.ModelList)
            {
                // Go through all models

                float minX = m.MinExtents[0];
                float minY = m.MinExtents[1];
                float maxX = m.MaxExtents[0];


                // With a platform width of 100, spacing of 5 and model widths 40, 40 and 30,
                // models start at x 0 and 45. The third would end at 90 + 30 = 120, which is more
                // than 100, so it starts a new row.
                if (((xOnPlatform + maxX - minX) > platform.m_PlatformExtents[0]))
                {
                    yOnPlatform += max_height + ySpacing;
                    xOnPlatform = 0;
                }

                // Each model's minimum corner is moved to the current slot, and its bottom is
                // lifted just above z = 0.
                m.RelativeTranslate(xOnPlatform - minX, yOnPlatform - minY, -m.MinExtents[2]+0.1e-3f); // Fine adjust 0.1mm to avoid overlap
                xOnPlatform = xOnPlatform + maxX - minX + xSpacing;
            }

            // MAKE ALL IN THE MIDDLE OF THE PLATFORM
            float xMin, xMax, yMin, yMax;
            // These bounds read the extents after the moves, so they depend on RelativeTranslate
            // keeping MinExtents and MaxExtents up to date.
            xMin = yMin = 1.0e30f;
            xMax = yMax = -1.0e30f;

            foreach (Model m in platform.ModelList)
            {
                if (m.MinExtents[0] < xMin)
                {
                    xMin = m.MinExtents[0];
                }
                if (m.MinExtents[1] < yMin)
                {
                    yMin = m.MinExtents[1];
                }
                if (m.MaxExtents[0] > xMax)
                {
                    xMax = m.MaxExtents[0];
                }
                if (m.MaxExtents[1] > yMax)
                {
                    yMax = m.MaxExtents[1];
                }
            }
            // The group is moved by the gap between the platform centre and the bounding-box
            // centre. With an empty list, the loop below does nothing.
            float xTranslation = (platform.m_PlatformExtents[0] / 2.0f) - (xMax + xMin) / 2.0f;
            float yTranslation = ((platform.m_PlatformExtents[1]) / 2.0f) - (yMax + yMin) / 2.0f;

            foreach (Model m in platform.ModelList)
            {
                m.RelativeTranslate(xTranslation, yTranslation);
                // All stored translation offsets are reset so later moves start from the new
                // layout.
                m.TranslateX = 0;
                m.TranslateY = 0;

            }

            PreviousTranslationX = 0;
            PreviousTranslationY = 0;

            m_DLGOrientScale.TranslationX = 0;
            m_DLGOrientScale.TranslationY = 0;
        }
    }
}
