// Stand-in for the outside SharpGL OpenGL library: its WPF control. It shows nothing; it raises
// OpenGLInitialized once when loaded, Resized when its size changes and OpenGLDraw on a timer,
// each with the OpenGL object it owns.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SharpGL.SceneGraph;

namespace SharpGL.WPF
{
    public class OpenGLControl : UserControl
    {
        // About 20 frames a second.
        private static readonly TimeSpan DrawInterval = TimeSpan.FromMilliseconds(50);

        private OpenGL m_gl = new OpenGL();
        private DispatcherTimer m_timer;

        public event OpenGLEventHandler OpenGLInitialized;
        public event OpenGLEventHandler OpenGLDraw;
        public event OpenGLEventHandler Resized;

        public OpenGLControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            SizeChanged += OnSizeChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetSize();
            OpenGLInitialized?.Invoke(this, new OpenGLEventArgs(m_gl));
            Resized?.Invoke(this, new OpenGLEventArgs(m_gl));

            m_timer = new DispatcherTimer(DispatcherPriority.Render);
            m_timer.Interval = DrawInterval;
            m_timer.Tick += (s, a) => OpenGLDraw?.Invoke(this, new OpenGLEventArgs(m_gl));
            m_timer.Start();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (m_timer != null)
            {
                m_timer.Stop();
                m_timer = null;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
            if (IsLoaded)
            {
                Resized?.Invoke(this, new OpenGLEventArgs(m_gl));
            }
        }

        private void SetSize()
        {
            m_gl.RenderContextProvider.Width = (int)ActualWidth;
            m_gl.RenderContextProvider.Height = (int)ActualHeight;
        }
    }
}
