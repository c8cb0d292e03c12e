// Stand-in for the CAD's runtime and geometry API (Teigha.Runtime, Teigha.Geometry): the members
// that the plug-in and the host program call.
using System;
using System.Globalization;

namespace Teigha.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum CommandFlags { Modal = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string group, string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}

namespace Teigha.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d m)
        {
            double[] a = m.Entries;
            return new Point3d(a[0] * X + a[1] * Y + a[2] * Z + a[3], a[4] * X + a[5] * Y + a[6] * Z + a[7], a[8] * X + a[9] * Y + a[10] * Z + a[11]);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", X, Y, Z);
        }
    }

    /// <summary>
    /// An affine transform, kept as the top three rows of its 4x4 matrix (row by row, the fourth
    /// column is the displacement). The default value is the identity.
    /// </summary>
    public struct Matrix3d
    {
        static readonly double[] identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 };
        readonly double[] entries;

        Matrix3d(double[] entries)
        {
            this.entries = entries;
        }

        internal double[] Entries => entries ?? identity;

        public static Matrix3d Identity => default(Matrix3d);

        /// <summary>Moves to the point, after rotating about Z by the angle and scaling by the factor.</summary>
        public static Matrix3d Placement(Point3d position, double angle, double scale)
        {
            double c = Math.Cos(angle) * scale, s = Math.Sin(angle) * scale;
            return new Matrix3d(new[] { c, -s, 0, position.X, s, c, 0, position.Y, 0, 0, scale, position.Z });
        }

        public static Matrix3d operator *(Matrix3d left, Matrix3d right)
        {
            double[] a = left.Entries, b = right.Entries, r = new double[12];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 4; j++)
                    r[4 * i + j] = a[4 * i] * b[j] + a[4 * i + 1] * b[4 + j] + a[4 * i + 2] * b[8 + j] + (j == 3 ? a[4 * i + 3] : 0);
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            double[] a = Entries;
            double c0 = a[5] * a[10] - a[6] * a[9], c1 = a[6] * a[8] - a[4] * a[10], c2 = a[4] * a[9] - a[5] * a[8];
            double det = a[0] * c0 + a[1] * c1 + a[2] * c2;
            double[] r =
            {
                c0 / det, (a[2] * a[9] - a[1] * a[10]) / det, (a[1] * a[6] - a[2] * a[5]) / det, 0,
                c1 / det, (a[0] * a[10] - a[2] * a[8]) / det, (a[2] * a[4] - a[0] * a[6]) / det, 0,
                c2 / det, (a[1] * a[8] - a[0] * a[9]) / det, (a[0] * a[5] - a[1] * a[4]) / det, 0,
            };
            for (int i = 0; i < 3; i++)
                r[4 * i + 3] = -(r[4 * i] * a[3] + r[4 * i + 1] * a[7] + r[4 * i + 2] * a[11]);
            return new Matrix3d(r);
        }
    }
}
