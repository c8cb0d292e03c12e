// Stand-in for the CAD's drawing database (Teigha.DatabaseServices): objects with ids and handles,
// layers, blocks, lines, block references, dimensions, xdata, transactions and cloning between
// databases. Only the members that the plug-in and the host program call.
using System;
using System.Collections.Generic;
using System.IO;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum DuplicateRecordCloning { Ignore }

    public struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }

        public long Value { get; }

        public override string ToString() => Value.ToString("X");
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static ObjectId Null => default(ObjectId);

        public Database Database => Target?.Database;

        public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;

        public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;

        public override bool Equals(object obj) => obj is ObjectId id && id == this;

        public override int GetHashCode() => Target?.GetHashCode() ?? 0;
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class IdPair
    {
        internal IdPair(ObjectId value)
        {
            Value = value;
        }

        public ObjectId Value { get; }
    }

    public class IdMapping
    {
        internal readonly Dictionary<ObjectId, ObjectId> Pairs = new Dictionary<ObjectId, ObjectId>();

        public IdPair Lookup(ObjectId key) => new IdPair(Pairs[key]);
    }

    public struct TypedValue
    {
        public TypedValue(short typeCode, object value)
        {
            TypeCode = typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }

        public override string ToString() => TypeCode + ":" + Value;
    }

    public class ResultBuffer
    {
        internal readonly List<TypedValue> Values = new List<TypedValue>();

        public void Add(TypedValue value) => Values.Add(value);

        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(Values);
    }

    public class ResultBufferEnumerator
    {
        readonly List<TypedValue> values;
        int index = -1;

        internal ResultBufferEnumerator(List<TypedValue> values)
        {
            this.values = values;
        }

        public TypedValue Current => values[index];

        public bool MoveNext() => ++index < values.Count;
    }

    public class DBObject
    {
        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public bool IsErased { get; private set; }
        internal int OpenCount { get; set; }
        public ResultBuffer XData { get; set; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);

        public void Erase() => IsErased = true;

        /// <summary>A copy that belongs to no database until it is appended.</summary>
        public DBObject Clone()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.Database = null;
            copy.Handle = default(Handle);
            copy.OwnerId = ObjectId.Null;
            if (XData != null)
            {
                copy.XData = new ResultBuffer();
                copy.XData.Values.AddRange(XData.Values);
            }
            return copy;
        }
    }

    public class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }

        public string Layer => ((LayerTableRecord)LayerId.Target).Name;

        /// <summary>Only lines have geometry of their own in this stand-in.</summary>
        public virtual void TransformBy(Matrix3d transform)
        {
        }
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    public class BlockReference : Entity
    {
        public ObjectId BlockTableRecord { get; internal set; }
        public Point3d Position { get; internal set; }
        public double Rotation { get; internal set; }
        public double ScaleFactor { get; internal set; } = 1;

        public Matrix3d BlockTransform => Matrix3d.Placement(Position, Rotation, ScaleFactor);
    }

    /// <summary>A dimension is drawn by a block whose objects are in world placement.</summary>
    public class Dimension : Entity
    {
        public ObjectId DimBlockId { get; internal set; }
    }

    public class RotatedDimension : Dimension { }
    public class AlignedDimension : Dimension { }
    public class ArcDimension : Dimension { }
    public class DiametricDimension : Dimension { }
    public class LineAngularDimension2 : Dimension { }
    public class OrdinateDimension : Dimension { }
    public class Point3AngularDimension : Dimension { }
    public class RadialDimension : Dimension { }
    public class RadialDimensionLarge : Dimension { }
    public class PolylineVertex3d : Entity { }
    public class Vertex2d : Entity { }
    public class DBText : Entity { }
    public class MText : Entity { }

    public class LayerTableRecord : DBObject
    {
        public string Name { get; internal set; }
    }

    public class LayerTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Layers = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        /// <summary>As in the CAD, a closed table can't be read: it must be open in a transaction.</summary>
        public ObjectId this[string name] => OpenCount > 0 ? Layers[name] : throw new InvalidOperationException("eNotOpenForRead");
    }

    public class BlockTableRecord : DBObject
    {
        internal readonly List<Entity> Entities = new List<Entity>();

        public string Name { get; internal set; }

        /// <summary>The drawing of an external reference, read into a database of its own.</summary>
        internal Database XrefDatabase { get; set; }

        public bool IsFromExternalReference => XrefDatabase != null;

        /// <summary>What the block draws: for an xref, the model space of its drawing.</summary>
        internal List<Entity> Contents => XrefDatabase?.ModelSpace.Entities ?? Entities;

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity, ObjectId);
            Entities.Add(entity);
            return id;
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>
    /// A plain transaction: objects are changed in place, and there is no undo. The objects that it
    /// opens are closed again when it ends.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly List<DBObject> opened = new List<DBObject>();

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Target == null || id.Target.IsErased && !openErased)
                throw new InvalidOperationException(id.Target == null ? "eNullObjectId" : "eWasErased");
            id.Target.OpenCount++;
            opened.Add(id.Target);
            return id.Target;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
            foreach (DBObject obj in opened)
                obj.OpenCount--;
            opened.Clear();
        }
    }

    public class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly Dictionary<string, BlockTableRecord> Blocks = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            LayerTableId = Add(new LayerTable(), ObjectId.Null);
            Clayer = Layer("0");
            CurrentSpaceId = Block("*Model_Space").ObjectId;
        }

        public string Filename { get; internal set; } = "";
        public ObjectId LayerTableId { get; }
        public ObjectId CurrentSpaceId { get; }
        public ObjectId Clayer { get; set; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        internal bool IsDisposed { get; private set; }

        internal BlockTableRecord ModelSpace => (BlockTableRecord)CurrentSpaceId.Target;

        /// <summary>Puts the object in, with the next handle: handles follow the order of creation.</summary>
        internal ObjectId Add(DBObject obj, ObjectId owner)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(Filename);
            obj.Database = this;
            obj.Handle = new Handle(objects.Count + 1);
            obj.OwnerId = owner;
            objects.Add(obj.Handle.Value, obj);
            return obj.ObjectId;
        }

        /// <summary>The layer of that name, made when the drawing has none.</summary>
        internal ObjectId Layer(string name)
        {
            LayerTable table = (LayerTable)LayerTableId.Target;
            if (!table.Layers.ContainsKey(name))
                table.Layers[name] = Add(new LayerTableRecord { Name = name }, LayerTableId);
            return table.Layers[name];
        }

        /// <summary>The block of that name, made empty when the drawing has none yet.</summary>
        internal BlockTableRecord Block(string name)
        {
            if (!Blocks.ContainsKey(name))
            {
                Blocks[name] = new BlockTableRecord { Name = name };
                Add(Blocks[name], ObjectId.Null);
            }
            return Blocks[name];
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(Filename);
            return objects[objHandle.Value].ObjectId;
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            Bricscad.DrawingFile.Read(this, fileName, null);
        }

        /// <summary>
        /// Copies objects of this database into the owner's database: a layer record into its
        /// layer table, an entity into the owner block with its layer brought by name. A layer that
        /// the destination already has is kept and used (DuplicateRecordCloning.Ignore).
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            Database destination = id.Database;
            foreach (ObjectId source in identifiers)
            {
                if (source.Database != this || IsDisposed)
                    throw new InvalidOperationException("eWrongDatabase");
                if (source.Target is LayerTableRecord layer)
                {
                    mapping.Pairs[source] = destination.Layer(layer.Name);
                    continue;
                }
                Entity copy = (Entity)source.Target.Clone();
                copy.LayerId = destination.Layer(((Entity)source.Target).Layer);
                mapping.Pairs[source] = ((BlockTableRecord)id.Target).AppendEntity(copy);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
