/*
 * Persists the settings tree to an encrypted file and reads it back. Save serializes the object to
 * XML, zero-pads the bytes to a multiple of Blowfish's 8-byte block, enciphers them and writes the
 * ciphertext followed by a 4-byte pad count; Load undoes those steps in reverse order. Both find
 * the file through GetAssemblyPath, and neither lets an exception escape: Save returns false, and
 * Load falls back to a freshly constructed Config.
 */
namespace Norvirex
{
    using BlowFishCSharp;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// The public fields below become the top-level XML elements. Each field gets its own instance,
    /// so a new Config holds ten separate PrintMode objects (three per ConfigMaterial plus
    /// CurrentPrintMode), all with identical defaults.
    /// </summary>
    public class Config
    {
        public ConfigGlobal global = new ConfigGlobal();
        public ConfigMaterial ABS = new ConfigMaterial();
        public ConfigMaterial PLA = new ConfigMaterial();
        public ConfigMaterial ABS_CUBE = new ConfigMaterial();
        public PrintMode CurrentPrintMode = new PrintMode();

        /// <summary>
        /// Returns false if any step throws. That includes a missing target folder, because
        /// FileMode.Create does not create directories.
        /// </summary>
        public virtual bool Save()
        {
            const string FileName = "Configuration.xml";
            string Path;

            System.IO.MemoryStream output = new System.IO.MemoryStream();
            System.IO.MemoryStream paddedStream = new System.IO.MemoryStream();
            // Load derives its key the same way; the two must produce the same bytes or saved
            // files cannot be read back.
            byte[] Key1 = Encoding.ASCII.GetBytes(Blowfish.UnScrambleKey(""));
            Blowfish encryption = new Blowfish(Key1);
            try
            {
                Path = GetAssemblyPath();

                Path = Path + "\\" + FileName;

                System.IO.StreamWriter TextWriter = new System.IO.StreamWriter(output);
                XmlSerializer _xs = new XmlSerializer(this.GetType());
                _xs.Serialize(TextWriter, this);

                Byte[] bytes = output.ToArray();
                TextWriter.Close();

                paddedStream.Write(bytes, 0, bytes.Length);
                // Example: 1003 bytes of XML gives 1003 & 7 = 3, so five zero bytes bring the
                // length to 1008 and padding becomes 5. A length already divisible by 8 adds
                // nothing and leaves padding at 0.
                int padding = bytes.Length & 0x7;
                byte[] pad = new byte[1];
                pad[0] = 0;
                if (padding > 0)
                {
                    for (int i=0;i<(8-padding);i++)
                        paddedStream.Write(pad, 0, 1);
                    padding = 8 - padding;
                }

                bytes = paddedStream.ToArray();
                paddedStream.Close();
                // The array handed to Encipher is the one written below, so its length has to stay
                // a whole number of 8-byte blocks.
                encryption.Encipher(bytes, bytes.Length);

                byte[] paddingBytes = BitConverter.GetBytes(padding);

                // The file layout is the ciphertext, then the pad count as four bytes: for the
                // example, 1008 + 4 = 1012 bytes.
                using (BinaryWriter stream = new BinaryWriter(File.Open(Path, FileMode.Create)))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Write(paddingBytes, 0, 4);
                    stream.Close();
                }

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Any exception is caught below and a default Config is returned. Examples are a missing
        /// file, a file under 4 bytes (which makes the array size negative), a pad count larger
        /// than the data, or XML that does not parse.
        /// </summary>
        public static Config Load()
        {
            System.IO.MemoryStream output = new System.IO.MemoryStream();
            Type objectType = typeof(Config);
            const string FileName = "Configuration.xml";
            string Path;
            StreamReader TextReader;
            Config NewConfig;
            XmlSerializer _xs = new XmlSerializer(objectType);

            byte[] Key1 = Encoding.ASCII.GetBytes(Blowfish.UnScrambleKey(""));
            Blowfish decryption = new Blowfish(Key1);

            try
            {
                Path = GetAssemblyPath();

                Path = Path + "\\" + FileName;

                FileStream Stream = new FileStream(Path, FileMode.Open, FileAccess.Read);
                try
                {
                    // Everything except the trailing 4 bytes is ciphertext. The loop repeats
                    // because Read may return fewer bytes than asked for, and it stops if Read
                    // returns 0.
                    byte[] bytes = new byte[Stream.Length - 4];
                    int toRead = (int)Stream.Length - 4;
                    int index = 0;
                    while (toRead > 0)
                    {
                        int read = Stream.Read(bytes, index, toRead);
                        if (read == 0)
                            break;
                        index += read;
                        toRead -= read;
                    }
                    byte[] paddingBytes = new byte[4];
                    Stream.Read(paddingBytes, 0, 4);
                    int padding = BitConverter.ToInt32(paddingBytes, 0);
                    Stream.Close();          

                    decryption.Decipher(bytes, bytes.Length);
                    
                    // Drops the zero padding before parsing, e.g. 1008 - 5 = 1003 bytes of XML.
                    // The stream is then rewound so the reader starts at its first byte.
                    output.Write(bytes, 0, bytes.Length-padding);                    
                    output.Seek(0, SeekOrigin.Begin);
                    TextReader = new StreamReader(output, Encoding.UTF8);
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Prohibiting DTDs and clearing the resolver stop the reader from processing
                    // document type declarations or fetching external resources while parsing.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    NewConfig = (Config)_xs.Deserialize(XmlReader.Create(TextReader, settings));
                    TextReader.Close();
                }
                finally
                {
                    if (Stream != null)
                        Stream.Dispose();
                }
            }
            catch (Exception e)
            {
                e.ToString();
                NewConfig = (Config)objectType.GetConstructor(Type.EmptyTypes).Invoke(null);
            }
            return NewConfig;
        }

        /// <summary>
        /// Despite the name, returns a Cube folder under the current user's application data
        /// directory, not the assembly's location. Callers append a backslash and the file name.
        /// </summary>
        public static string GetAssemblyPath()
        {
            string Path = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            Path = Path + @"\Cube";
            return Path;
        }
    }
}
