using System; 
using System.Threading;

namespace Norvirex
{
    public delegate void DELEGATE_VoidVoid();
    public delegate void DELEGATE_VoidString(string name);

	/// <summary>
	/// Runs one stored delegate at a time on a background thread. Each Launch stores the work and
	/// signals the event once.
	/// </summary>
	public class _3DThread
	{
        private AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private DELEGATE_VoidVoid _workToDo = null;
        private DELEGATE_VoidString _workToDoString = null;
        private string _workToDoDescription = "";
        /// <summary>
        /// Static, so it is shared by every instance.
        /// </summary>
        public static bool Busy { get; set; }
        public bool Aborted { get; set; }
        string todo = "";
        string _filename = "";

        public _3DThread()
        {
            Thread workerThread = new Thread(Worker);
            // restarting the App might leave an orphaned thread, this ensures no orphaned threads...
            workerThread.IsBackground = true;
            workerThread.Start();
            Busy = false;
            Aborted = false;
        }

        void Worker()
        {
            while (true)
            {
                Aborted = false;
                // Several Launch calls made before the worker wakes collapse into one run of
                // whichever delegate was stored last.
                _autoResetEvent.WaitOne();
                // The parameterless delegate wins when both are set, so the string overloads clear
                // it first.
                if (_workToDo != null)
                {
                    todo = _workToDoDescription;
                    _workToDo();
                }
                else if (_workToDoString != null)
                {
                    todo = _workToDoDescription;
                    _workToDoString(_filename);
                }
                Busy = false;
            }
        }

        // setting up the Delegate...this can clearly be extended for different arguments
        public void Launch(DELEGATE_VoidVoid workToDo, string workToDoDescription)
        {
            Busy = true;
            _workToDoDescription = workToDoDescription;
            _workToDo = workToDo;
            _autoResetEvent.Set();
        }

        public void Launch(DELEGATE_VoidString workToDo, string filename, string workToDoDescription)
        {
            Busy = true;
            _workToDoDescription = workToDoDescription;
            _filename = filename;
            _workToDo = null;
            _workToDoString = workToDo;
            _autoResetEvent.Set();
        }

        public void Launch(DELEGATE_VoidString workToDo)
        {
            Busy = true;
            // Reuses the file name and description from the previous string launch.
            _workToDo = null;
            _workToDoString = workToDo;
            _autoResetEvent.Set();
        }
    }
}
