// Stand-in for the outside SharpGL OpenGL library: the OpenGL class with only the constants and
// calls the Norvirex program makes. It renders nothing; it keeps only the viewport, which the
// program reads back, and the size of the control it draws in.
using System;

namespace SharpGL
{
    public class OpenGL
    {
        // Values as in OpenGL, except GL_LIGHT0, which there shares 0x4000 with
        // GL_COLOR_BUFFER_BIT; here every constant has a value of its own.
        public const uint GL_POINTS = 0x0000;
        public const uint GL_LINES = 0x0001;
        public const uint GL_LINE_LOOP = 0x0002;
        public const uint GL_TRIANGLES = 0x0004;
        public const uint GL_POLYGON = 0x0009;
        public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
        public const uint GL_COLOR_BUFFER_BIT = 0x4000;
        public const uint GL_FRONT = 0x0404;
        public const uint GL_BACK = 0x0405;
        public const uint GL_LIGHTING = 0x0B50;
        public const uint GL_DEPTH_TEST = 0x0B71;
        public const uint GL_VIEWPORT = 0x0BA2;
        public const uint GL_AMBIENT = 0x1200;
        public const uint GL_DIFFUSE = 0x1201;
        public const uint GL_COMPILE = 0x1300;
        public const uint GL_AMBIENT_AND_DIFFUSE = 0x1602;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_PROJECTION = 0x1701;
        public const uint GL_LINE = 0x1B01;
        public const uint GL_FILL = 0x1B02;
        public const uint GL_RENDER = 0x1C00;
        public const uint GL_SELECT = 0x1C02;
        public const uint GL_LIGHT0 = 0x4100;

        private int[] m_viewport = new int[4];

        public OpenGL()
        {
            RenderContextProvider = new RenderContextProvider();
        }

        /// <summary>
        /// The surface drawn on; its size follows the control.
        /// </summary>
        public RenderContextProvider RenderContextProvider { get; private set; }

        public void Begin(uint mode) { }
        public void End() { }
        public void Vertex(float x, float y, float z) { }
        public void Normal(float nx, float ny, float nz) { }
        public void Color(float red, float green, float blue) { }
        public void Color(float[] rgb) { }

        public void NewList(uint list, uint mode) { }
        public void EndList() { }
        public void CallList(uint list) { }
        public void DeleteLists(uint list, int range) { }

        public void Clear(uint mask) { }
        public void ClearColor(float red, float green, float blue, float alpha) { }
        public void Enable(uint cap) { }
        public void Disable(uint cap) { }
        public void Flush() { }
        public void Finish() { }

        /// <summary>
        /// Only GL_VIEWPORT is asked for: gives x, y, width and height as last set by Viewport.
        /// </summary>
        public void GetInteger(uint pname, int[] parameters)
        {
            if (pname == GL_VIEWPORT)
            {
                Array.Copy(m_viewport, parameters, Math.Min(m_viewport.Length, parameters.Length));
            }
        }

        public void InitNames() { }
        public void PushName(uint name) { }
        public void LoadName(uint name) { }
        public void SelectBuffer(int size, uint[] buffer) { }

        /// <summary>
        /// Returns the hits of the select mode being left; nothing is drawn, so there are none.
        /// </summary>
        public int RenderMode(uint mode)
        {
            return 0;
        }

        public void Light(uint light, uint pname, float[] parameters) { }
        public void Material(uint face, uint pname, float[] parameters) { }
        public void LineWidth(float width) { }
        public void PointSize(float size) { }
        public void PolygonMode(uint face, uint mode) { }

        public void MatrixMode(uint mode) { }
        public void LoadIdentity() { }
        public void LoadMatrix(double[] m) { }
        public void MultMatrix(double[] m) { }
        public void PushMatrix() { }
        public void PopMatrix() { }
        public void Ortho(double left, double right, double bottom, double top, double zNear, double zFar) { }
        public void Perspective(double fovy, double aspect, double zNear, double zFar) { }
        public void PickMatrix(double x, double y, double width, double height, int[] viewport) { }

        public void Viewport(int x, int y, int width, int height)
        {
            m_viewport = new int[] { x, y, width, height };
        }
    }

    public class RenderContextProvider
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }
}
