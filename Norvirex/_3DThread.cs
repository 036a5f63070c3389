using System;
using System.Collections;
using System.Threading;
using System.Windows;
/* This 3DThread class implements methods to 
 * manage the threading in 3DModel.cs
 */
namespace Norvirex
{
    /// <summary>
    /// Runs one delegate at a time on a background thread. Busy stays true from launch until the
    /// delegate returns, and any launch made while Busy is refused.
    /// </summary>
    class _3DThread
    {
        //*********************general thread methods, must include regardless of thread structure********************
        private struct StrArrayMethodInfo
        {
            public DELEGATE_VoidStringArray Method;
            public ArrayList Param;
        }
        private struct StrMethodInfo
        {
            public DELEGATE_VoidString Method;
            public String Param;
        }
        //used to implement a string method that returns a value
        private struct StrStrMethodInfo
        {
            public DELEGATE_StringString Method;
            public String Param;
        }
        //------------
        private struct VoidMethodInfo
        {
            public DELEGATE_VoidVoid Method;
        }
        
        //Attributes to manage the thread
        private bool m_Busy;
        private String m_Name="";
        private XCD m_Error;
        private String m_strError = "";
        /// <summary>
        /// The thread this instance launched last. Abort acts on this thread.
        /// </summary>
        private System.Threading.Thread m_Thread;      //thread that runs the launched method
        private static DateTime m_startTime;                  //to compute operation time. For debugging prupose      
        
        public _3DThread(String Name)
        {
            m_Name = Name;
        }
        public String Name
        {
            get { return m_Name; }
        }
        public bool Busy
        {
            //if thread is busy  return busy=true     
            get { return m_Busy; }
        }
        public XCD Error
        {
            get { return m_Error; }
        }
        public String strError
        {
            get { return m_strError; }
        }
        /// <summary>
        /// Shows a message box, so it must be called from a thread that can display UI. It returns
        /// XBusy while a task is running and XOK otherwise.
        /// </summary>
        private XCD CheckBusy()
        {
            if (m_Busy)
            {
                System.Windows.MessageBox.Show(m_Name + " thread is busy.\nUnable to execute new task.",
                    m_Name + " Thread",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
                return XCD.XBusy;
            }
            return XCD.XOK;
        }
        /// <summary>
        /// Both outcomes give XOK, so callers cannot tell a refused launch from a started one by
        /// the return value. A refusal is reported to the user by CheckBusy.
        /// </summary>
        public XCD Launch(DELEGATE_VoidStringArray AppMethod, ArrayList val, String Name)
        {
            StrArrayMethodInfo Info;
            Info.Method = new DELEGATE_VoidStringArray(AppMethod);
            Info.Param = val;
            if (CheckBusy() != XCD.XOK) return XCD.XOK; //do not return the error is handled
            // The name is replaced only after the busy check, so a refused launch leaves the
            // running task's name in place.
            m_Name = Name;
            // Busy is set before Start, so a second launch that arrives before the new thread
            // begins running is still refused.
            m_Busy = true;
            m_Error = XCD.XOK;
            m_Thread = new 
                System.Threading.Thread(new ParameterizedThreadStart(RunStrArrayThreadMethod));
            m_Thread.Name = m_Name;
            m_Thread.Start(Info);
            return XCD.XOK;
        }
        public XCD Launch(DELEGATE_VoidString AppMethod, String val, String Name)
        {
            //used this way, it cannot return a value
            StrMethodInfo Info;
            Info.Method = new DELEGATE_VoidString(AppMethod);
            Info.Param = val;
            if (CheckBusy() != XCD.XOK) return XCD.XOK; //do not return the error is handled
            m_Name = Name;
            m_Busy = true;
            m_Error = XCD.XOK;
            m_Thread =
                new System.Threading.Thread(new ParameterizedThreadStart(RunStrThreadMethod));
            m_Thread.Name = m_Name;
            m_Thread.Start(Info);
            
            return XCD.XOK;
        }
        //runs thread method
        private void RunStrArrayThreadMethod(object data)
        {
            m_startTime = System.DateTime.Now;
            ((StrArrayMethodInfo)data).Method(((StrArrayMethodInfo)data).Param);
            TimeSpan elapsedTime = System.DateTime.Now - m_startTime;
            // Busy is cleared only when the delegate returns. If the delegate throws, the thread
            // ends before this line runs.
            m_Busy = false;
        }
        //RunStrThreadMethod
        private void RunStrThreadMethod(object data)
        {
            m_startTime = System.DateTime.Now;
            ((StrMethodInfo)data).Method(((StrMethodInfo)data).Param);
            TimeSpan elapsedTime = System.DateTime.Now - m_startTime;
            m_Busy = false;
        }

        //-----------------
        //To launch any method that gets one String as parameter
        //and return a string (Csv formatted)
        public XCD LaunchMethod(DELEGATE_StringString AppMethod, String val, String Name)
        {
            //launches any function
            StrStrMethodInfo Info;
            Info.Method = new DELEGATE_StringString(AppMethod);
            Info.Param = val;
            if (CheckBusy() != XCD.XOK) return XCD.XOK; //do not return the error is handled               
            m_Name = Name;
            m_Busy = true;
            // The previous result is cleared before the start, so strError stays empty until the
            // new delegate returns. m_Error is not reset by this launch.
            m_strError = "";
            m_Thread = 
                new System.Threading.Thread(new ParameterizedThreadStart(RunStrStrThreadMethod));
            m_Thread.Name = m_Name;
            m_Thread.Start(Info);
            return XCD.XOK;
        }
        //-----------------
        private void RunStrStrThreadMethod(object data)
        {
            m_startTime = System.DateTime.Now;
            // The delegate's return string becomes strError. Read it only after Busy has turned
            // false.
            m_strError = ((StrStrMethodInfo)data).Method(((StrStrMethodInfo)data).Param);
            TimeSpan elapsedTime = System.DateTime.Now - m_startTime;
            m_Busy = false;
        }
        public XCD Launch(DELEGATE_VoidVoid AppMethod, String Name)
        {
            VoidMethodInfo Info;
            Info.Method = new DELEGATE_VoidVoid(AppMethod);
            if (CheckBusy() != XCD.XOK) return XCD.XOK; //do not return the error is handled
            m_Name = Name;
            m_Busy = true;
            m_Error = XCD.XOK;
            m_Thread = new System.Threading.Thread(new ParameterizedThreadStart(RunVoidThreadMethod));
            m_Thread.Name = m_Name;
            m_Thread.Start(Info);

            return XCD.XOK;
        }
        //----------------------------
        //runs thread method
        private void RunVoidThreadMethod(object data)
        {
            m_startTime = System.DateTime.Now;
            ((VoidMethodInfo)data).Method();
            TimeSpan elapsedTime = System.DateTime.Now - m_startTime;
            m_Busy = false;
        }
        
        //allows interrumption from the application
        public void Abort()
        {
            TimeSpan tout = new TimeSpan(0, 0, 30); //thirty seconds
            if (m_Busy)
            {
                // Thread.Abort raises ThreadAbortException in the worker, which stops the run
                // method before it can reset Busy.
                m_Thread.Abort();
                // If the worker has not ended within 30 seconds, Busy stays true and every later
                // launch is refused.
                if (!m_Thread.Join(tout)) //thread did not stop after 30 seconds
                {
                    System.Windows.MessageBox.Show(m_Name + " thread did not terminate.",
                        "Thread",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Hand);
                    return;
                }
                m_Busy = false;
            }
        }
    }
}
