// Stand-in for the outside BlowFishCSharp library: the Blowfish cipher class the Norvirex
// program names. The cipher work is handed on to BouncyCastle's BlowfishEngine.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowFishCSharp
{
    public class Blowfish
    {
        private const int BlockSize = 8;

        private BlowfishEngine m_encipher = new BlowfishEngine();
        private BlowfishEngine m_decipher = new BlowfishEngine();

        public Blowfish(byte[] key)
        {
            m_encipher.Init(true, new KeyParameter(key));
            m_decipher.Init(false, new KeyParameter(key));
        }

        /// <summary>
        /// Enciphers the first length bytes of data in place, whole 8-byte blocks only; a shorter
        /// tail is left as it is.
        /// </summary>
        public void Encipher(byte[] data, int length)
        {
            Process(m_encipher, data, length);
        }

        /// <summary>
        /// Deciphers the first length bytes of data in place, whole 8-byte blocks only; a shorter
        /// tail is left as it is.
        /// </summary>
        public void Decipher(byte[] data, int length)
        {
            Process(m_decipher, data, length);
        }

        /// <summary>
        /// The program keeps its keys scrambled and unscrambles them here. This stand-in decodes
        /// nothing: it hands the text back as it came, so what is saved with it loads with it.
        /// </summary>
        public static string UnScrambleKey(string key)
        {
            return key;
        }

        private static void Process(BlowfishEngine engine, byte[] data, int length)
        {
            for (int offset = 0; offset + BlockSize <= length; offset += BlockSize)
            {
                engine.ProcessBlock(data, offset, data, offset);
            }
        }
    }
}
