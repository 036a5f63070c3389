using System;
using System.IO;

namespace Norvirex
{
    /// <summary>
    /// Plays a wave file named relative to the program's folder; a missing file plays nothing.
    /// </summary>
    static class SoundPlayer
    {
        public static void play(string fileName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (File.Exists(path))
                new System.Media.SoundPlayer(path).Play();
        }
    }
}
