// Stand-in for the outside SharpGL OpenGL library: the event arguments its control raises,
// carrying the OpenGL object to draw with.
using System;

namespace SharpGL.SceneGraph
{
    public delegate void OpenGLEventHandler(object sender, OpenGLEventArgs args);

    public class OpenGLEventArgs : EventArgs
    {
        public OpenGLEventArgs(OpenGL gl)
        {
            OpenGL = gl;
        }

        public OpenGL OpenGL { get; private set; }
    }
}
