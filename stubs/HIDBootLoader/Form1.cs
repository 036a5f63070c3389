// Stand-in for the outside HIDBootLoader library: the printer's firmware bootloader, a USB HID
// device, behind HIDBootLoader.Form1. No device is attached here, so none is detected and no
// firmware is ever programmed.
using System;
using System.IO;

namespace HIDBootLoader
{
    public class Form1
    {
        // The caller polls GetProgress while it is below this value.
        private const int ProgressDone = 4;

        private int m_progress;
        private bool m_updateOK;

        public Form1()
        {
        }

        /// <summary>
        /// Starts a new update: no progress, no success yet.
        /// </summary>
        public void InitUpdate()
        {
            m_progress = 0;
            m_updateOK = false;
        }

        /// <summary>
        /// Looks for the bootloader device; with no device attached there is none.
        /// </summary>
        public bool DetectBootloader()
        {
            return false;
        }

        /// <summary>
        /// Reads the firmware hex file (nothing is programmed from it here): 0 when read, 1 when it could not be read, 2 when cancelled
        /// (never here, as nothing is asked of the user).
        /// </summary>
        public int OpenHexFile(string dir, string file)
        {
            try
            {
                File.ReadAllBytes(Path.Combine(dir, file));
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Programs and verifies the device. With no device it finishes at once and fails.
        /// </summary>
        public void ProgramVerify()
        {
            m_updateOK = false;
            m_progress = ProgressDone;
        }

        public int GetProgress()
        {
            return m_progress;
        }

        public bool GetUpdateOK()
        {
            return m_updateOK;
        }
    }
}
