// Stand-in for DWG files: reads the stand-in's plain-text drawing format into a Database. One
// record a line, # starts a comment, points as x,y,z:
//   LAYER <name>
//   LINE <layer> <x,y,z> <x,y,z> [<code>:<value> ...]      the pairs are its xdata
//   BLOCK <name> ... END                                   a block definition
//   INSERT <layer> <block> <x,y,z> [<degrees> [<scale>]]   a reference to a block or an xref
//   XREF <name> <file>                                     an external reference (path relative to this file)
//   DIMENSION <layer> <block>                              a rotated dimension drawn by the block
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad
{
    internal static class DrawingFile
    {
        /// <summary>
        /// Reads the file into the database. An xref's drawing is read with the xref's name, and
        /// its layers other than "0" are then named as the CAD shows them: name|layer.
        /// </summary>
        internal static void Read(Database db, string file, string xrefName)
        {
            db.Filename = Path.GetFullPath(file);
            Func<string, ObjectId> layer = name => db.Layer(xrefName == null || name == "0" ? name : xrefName + "|" + name);
            BlockTableRecord space = db.ModelSpace;
            int number = 0;
            foreach (string line in File.ReadAllLines(file))
            {
                number++;
                string[] f = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                try
                {
                    switch (f[0].ToUpperInvariant())
                    {
                        case "LAYER":
                            layer(f[1]);
                            break;
                        case "BLOCK":
                            space = db.Block(f[1]);
                            break;
                        case "END":
                            space = db.ModelSpace;
                            break;
                        case "XREF":
                            Database xref = new Database(false, true);
                            Read(xref, Path.Combine(Path.GetDirectoryName(db.Filename), f[2]), f[1]);
                            db.Block(f[1]).XrefDatabase = xref;
                            break;
                        case "LINE":
                            Line l = new Line { LayerId = layer(f[1]), StartPoint = ParsePoint(f[2]), EndPoint = ParsePoint(f[3]) };
                            if (f.Length > 4)
                                l.XData = new ResultBuffer();
                            foreach (string[] pair in f.Skip(4).Select(p => p.Split(new[] { ':' }, 2)))
                                l.XData.Add(new TypedValue(short.Parse(pair[0], CultureInfo.InvariantCulture), pair[1]));
                            space.AppendEntity(l);
                            break;
                        case "INSERT":
                            space.AppendEntity(new BlockReference
                            {
                                LayerId = layer(f[1]),
                                BlockTableRecord = db.Block(f[2]).ObjectId,
                                Position = ParsePoint(f[3]),
                                Rotation = f.Length > 4 ? double.Parse(f[4], CultureInfo.InvariantCulture) * Math.PI / 180 : 0,
                                ScaleFactor = f.Length > 5 ? double.Parse(f[5], CultureInfo.InvariantCulture) : 1,
                            });
                            break;
                        case "DIMENSION":
                            space.AppendEntity(new RotatedDimension { LayerId = layer(f[1]), DimBlockId = db.Block(f[2]).ObjectId });
                            break;
                        default:
                            throw new FormatException("unknown record " + f[0]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    throw new InvalidDataException(file + ", line " + number + ": " + e.Message, e);
                }
            }
        }

        /// <summary>A point written as x,y,z; a missing z is 0.</summary>
        internal static Point3d ParsePoint(string text)
        {
            double[] c = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
        }
    }
}
