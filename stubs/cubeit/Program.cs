// Stand-in for cubeit.exe, the converter (slicer) that CubePrinterForm runs to turn a downloaded STL
// model into a .cube build file. Called as:
//   cubeit.exe "<model>" [-i] [-r] [-s] -cube1|-cube2 -hollow|-strong|-solid -abs|-pla|-all
// It slices nothing: it reads the STL (ASCII or binary) and writes <model without extension>.cube,
// a text file holding the options it was given and what it read. It exits with 1 when the model
// can't be read.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Cubeit
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: cubeit \"<model>\" [-i] [-r] [-s] -cube1|-cube2 -hollow|-strong|-solid -abs|-pla|-all");
                return 2;
            }
            string model = args[0];
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
            float[] max = { float.MinValue, float.MinValue, float.MinValue };
            int triangles = 0;
            try
            {
                byte[] data = File.ReadAllBytes(model);
                if (data.Length >= 84 && data.Length == 84 + 50L * BitConverter.ToUInt32(data, 80))
                {
                    // binary: 80-byte header, triangle count, then 50 bytes per triangle (normal, 3 vertices, attribute)
                    triangles = (int)BitConverter.ToUInt32(data, 80);
                    for (int t = 0; t < triangles; t++)
                    {
                        for (int v = 0; v < 9; v++)
                        {
                            Extend(min, max, v % 3, BitConverter.ToSingle(data, 84 + 50 * t + 12 + 4 * v));
                        }
                    }
                }
                else
                {
                    string[] words = Encoding.ASCII.GetString(data).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0 || words[0] != "solid")
                    {
                        throw new InvalidDataException("not an STL file");
                    }
                    for (int w = 0; w < words.Length; w++)
                    {
                        if (words[w] == "facet")
                        {
                            triangles++;
                        }
                        else if (words[w] == "vertex")
                        {
                            for (int a = 0; a < 3; a++)
                            {
                                Extend(min, max, a, float.Parse(words[w + 1 + a], CultureInfo.InvariantCulture));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("cubeit: cannot read model " + model + ": " + e.Message);
                return 1;
            }
            if (triangles == 0)
            {
                Console.Error.WriteLine("cubeit: model " + model + " holds no triangles");
                return 1;
            }

            // The build file sits beside the model, with its extension replaced (or added).
            string cube = Path.ChangeExtension(model, ".cube");
            File.WriteAllText(cube, "cubeit stand-in build file\n" +
                "model: " + Path.GetFileName(model.Replace('\\', '/')) + "\n" +
                "options: " + string.Join(" ", args.Skip(1)) + "\n" +
                "triangles: " + triangles + "\n" +
                "min: " + string.Join(" ", min.Select(f => f.ToString(CultureInfo.InvariantCulture))) + "\n" +
                "max: " + string.Join(" ", max.Select(f => f.ToString(CultureInfo.InvariantCulture))) + "\n");
            Console.WriteLine("cubeit: wrote " + cube);
            return 0;
        }

        static void Extend(float[] min, float[] max, int axis, float value)
        {
            min[axis] = Math.Min(min[axis], value);
            max[axis] = Math.Max(max[axis], value);
        }
    }
}
