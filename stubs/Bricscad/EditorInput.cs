// Stand-in for the CAD's editor (Bricscad.EditorInput): messages, keyword, entity and selection
// prompts answered from standard input, and the pick of nested objects under a point.
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Bricscad.EditorInput
{
    public enum PromptStatus { OK, None, Cancel, Error }

    public enum SelectionMethod { NotSpecified, PickPoint }

    public delegate void PromptForEntityEndingEventHandler(object sender, PromptForEntityEndingEventArgs e);

    public delegate void PromptForSelectionEndingEventHandler(object sender, PromptForSelectionEndingEventArgs e);

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class KeywordCollection : List<string>
    {
        public string Default { get; set; }
    }

    public class PromptKeywordOptions
    {
        public PromptKeywordOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public bool AllowNone { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }

    public class PromptNestedEntityOptions
    {
        public PromptNestedEntityOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public Point3d NonInteractivePickPoint { get; set; }
        public bool UseNonInteractivePickPoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint) : base(status, null)
        {
            ObjectId = objectId;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        readonly ObjectId[] containers;

        internal PromptNestedEntityResult(PromptStatus status, ObjectId objectId, Point3d pickedPoint, ObjectId[] containers) : base(status, objectId, pickedPoint)
        {
            this.containers = containers;
        }

        /// <summary>The block references and dimensions around the object, innermost first.</summary>
        public ObjectId[] GetContainers() => (ObjectId[])containers.Clone();
    }

    public class SelectedObject
    {
        /// <summary>
        /// The subentity argument is dropped in this stub; the CAD keeps it for the selected
        /// object's subentities.
        /// </summary>
        public SelectedObject(ObjectId id, SelectionMethod method, IntPtr subentity)
        {
            ObjectId = id;
            SelectionMethods = method;
        }

        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethods { get; }
    }

    public class SelectionSet : List<SelectedObject>
    {
        public ObjectId[] GetObjectIds() => this.Select(s => s.ObjectId).ToArray();
    }

    public class PromptForEntityEndingEventArgs : EventArgs
    {
        internal PromptForEntityEndingEventArgs(PromptEntityResult result)
        {
            Result = result;
        }

        public PromptEntityResult Result { get; private set; }

        public void ReplaceSelectedObject(SelectedObject selection)
        {
            Result = new PromptEntityResult(Result.Status, selection.ObjectId, Result.PickedPoint);
        }
    }

    public class PromptForSelectionEndingEventArgs : EventArgs
    {
        internal PromptForSelectionEndingEventArgs(SelectionSet selection)
        {
            Selection = selection;
        }

        public SelectionSet Selection { get; }

        public void Add(SelectedObject selection) => Selection.Add(selection);

        public void Remove(int index) => Selection.RemoveAt(index);
    }

    public class InputPointContext
    {
        internal InputPointContext(Point3d computedPoint)
        {
            ComputedPoint = computedPoint;
        }

        public Point3d ComputedPoint { get; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(Point3d point)
        {
            Context = new InputPointContext(point);
        }

        public InputPointContext Context { get; }
    }

    public class Editor
    {
        /// <summary>How far from a line a point may lie and still pick it, in drawing units.</summary>
        const double PickBox = 0.25;
        readonly Document document;

        internal Editor(Document document)
        {
            this.document = document;
        }

        public event PromptForEntityEndingEventHandler PromptForEntityEnding;
        public event PromptForSelectionEndingEventHandler PromptForSelectionEnding;
        public event PointMonitorEventHandler PointMonitor;

        /// <summary>The user coordinate system is the world's.</summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public void WriteMessage(string message) => Console.Write(message);

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string keywords = " [" + string.Join("/", options.Keywords) + "]" + (options.Keywords.Default == null ? "" : " <" + options.Keywords.Default + ">");
            while (true)
            {
                Console.Write("\n" + options.Message + keywords + ": ");
                string answer = Console.ReadLine()?.Trim();
                if (answer == null)
                    return new PromptResult(PromptStatus.Cancel, null);
                if (answer.Length == 0)
                    return new PromptResult(options.Keywords.Default == null ? PromptStatus.None : PromptStatus.OK, options.Keywords.Default);
                // Only a whole keyword matches in this stub; the CAD also takes a keyword's
                // abbreviation.
                string keyword = options.Keywords.Find(k => k.Equals(answer, StringComparison.OrdinalIgnoreCase));
                if (keyword != null)
                    return new PromptResult(PromptStatus.OK, keyword);
                Console.Write("\nInvalid keyword.");
            }
        }

        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            Point3d point = options.NonInteractivePickPoint;
            if (!options.UseNonInteractivePickPoint && !ReadPoint(options.Message, out point))
                return new PromptNestedEntityResult(PromptStatus.Cancel, ObjectId.Null, point, new ObjectId[0]);
            List<ObjectId> containers = new List<ObjectId>();
            Entity found = Find(document.Database.ModelSpace.Contents, Matrix3d.Identity, point, containers);
            return new PromptNestedEntityResult(found == null ? PromptStatus.Error : PromptStatus.OK, found?.ObjectId ?? ObjectId.Null, point, containers.ToArray());
        }

        /// <summary>The entity prompt: a typed point picks the object under it in the current space.</summary>
        internal PromptEntityResult GetEntity(string message)
        {
            Point3d point;
            if (!ReadPoint(message, out point))
                return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, point);
            ObjectId picked = Pick(point);
            PromptForEntityEndingEventArgs args = new PromptForEntityEndingEventArgs(new PromptEntityResult(picked == ObjectId.Null ? PromptStatus.Error : PromptStatus.OK, picked, point));
            PromptForEntityEnding?.Invoke(this, args);
            return args.Result;
        }

        /// <summary>A single-object selection prompt: null when cancelled.</summary>
        internal SelectionSet GetSelection(string message)
        {
            Point3d point;
            if (!ReadPoint(message, out point))
                return null;
            ObjectId picked = Pick(point);
            SelectionSet selection = new SelectionSet();
            if (picked != ObjectId.Null)
                selection.Add(new SelectedObject(picked, SelectionMethod.PickPoint, IntPtr.Zero));
            PromptForSelectionEnding?.Invoke(this, new PromptForSelectionEndingEventArgs(selection));
            return selection;
        }

        /// <summary>Reads a point typed as x,y[,z] and moves the cursor there; false when the line is empty or input ends.</summary>
        bool ReadPoint(string message, out Point3d point)
        {
            point = default(Point3d);
            Console.Write("\n" + message + ": ");
            string text = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(text))
                return false;
            point = Bricscad.DrawingFile.ParsePoint(text);
            // Raised only for a typed point in this stub; the CAD raises it as the cursor moves.
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(point));
            return true;
        }

        /// <summary>The object of the current space under the point: its outermost container when it is nested.</summary>
        ObjectId Pick(Point3d point)
        {
            PromptNestedEntityResult nested = GetNestedEntity(new PromptNestedEntityOptions("") { NonInteractivePickPoint = point, UseNonInteractivePickPoint = true });
            ObjectId[] containers = nested.GetContainers();
            return containers.Length > 0 ? containers[containers.Length - 1] : nested.ObjectId;
        }

        /// <summary>
        /// The innermost object under the point among the entities drawn with the transform, going
        /// down through block references, xrefs and dimensions; their ids are added to containers,
        /// innermost first.
        /// </summary>
        static Entity Find(List<Entity> entities, Matrix3d transform, Point3d point, List<ObjectId> containers)
        {
            foreach (Entity entity in entities.Where(e => !e.IsErased))
            {
                Line line = entity as Line;
                if (line != null && Distance(line.StartPoint.TransformBy(transform), line.EndPoint.TransformBy(transform), point) <= PickBox)
                    return entity;
                BlockReference reference = entity as BlockReference;
                ObjectId block = reference?.BlockTableRecord ?? (entity as Dimension)?.DimBlockId ?? ObjectId.Null;
                if (block == ObjectId.Null)
                    continue;
                Entity inner = Find(((BlockTableRecord)block.Target).Contents, reference == null ? transform : transform * reference.BlockTransform, point, containers);
                if (inner != null)
                {
                    containers.Add(entity.ObjectId);
                    return inner;
                }
            }
            return null;
        }

        static double Distance(Point3d a, Point3d b, Point3d p)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, dz = b.Z - a.Z;
            double length = dx * dx + dy * dy + dz * dz;
            double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy + (p.Z - a.Z) * dz) / length));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y, z = a.Z + t * dz - p.Z;
            return Math.Sqrt(x * x + y * y + z * z);
        }
    }
}
