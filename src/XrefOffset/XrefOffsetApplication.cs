/*
 * Lets the user pick an entity nested inside a block reference, xref or dimension during two
 * commands named in the string table, and hands the command a temporary copy of it in the current
 * drawing. InitializeApplication checks the host version, loads the layer setting from the
 * registry, reports license status and hooks document events. LoadCommands hooks command events,
 * and Doc_CommandWillStart adds entity, selection and pointer handlers for just those two
 * commands, which Doc_CommandEnded removes again. The selection handlers call GetEditObjectId,
 * which clones the nested entity into the current space, sets its layer, applies the container
 * transforms and records its id in _Pickedlist. When a document's lock mode is about to change,
 * CleanUp erases those copies and disposes the xref databases it read from disk.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;


namespace XrefOffset
{
#pragma warning disable IDE1006 // Naming Styles

    public class XrefOffsetApplication
    {
        /// <summary>
        /// Copy counter shared by all documents: -1 when the license or trial check passed, which
        /// removes the limit, otherwise it starts at 0 and GetEditObjectId increments it for each
        /// successful nested pick.
        /// </summary>
        public static long TTcounter = 0;

        /// <summary>
        /// Ids of the copies made in the host database; GetEditObjectId adds each committed copy,
        /// and CleanUp erases them and empties the list.
        /// </summary>
        static ObjectIdCollection _Pickedlist = new ObjectIdCollection();
        /// <summary>
        /// Cache of databases keyed by exact file name. Databases of open documents are reused from
        /// their documents; the others are read from disk and are disposed by CleanUp.
        /// </summary>
        static Dictionary<string, Database> _DatabaseDictionary = new Dictionary<string, Database>();
        /// <summary>
        /// Upper bound for TTcounter. Counting from 0, picks 1 to 6 pass (0 through 5 are not above
        /// 5) and the seventh, at 6, is refused.
        /// </summary>
        const int _levelmax = 5;
        /// <summary>
        /// True puts copies on the current layer; false keeps the copied layer and strips xdata
        /// from copies out of xrefs. XrefOffsetLayer saves it to the registry and
        /// InitializeApplication reads it back.
        /// </summary>
        private static bool _xlayer = false;
        /// <summary>
        /// Last cursor position from PointMonitor, used as the pick point when a selection ends. It
        /// is reset to null when either watched command ends.
        /// </summary>
        static Point3d? _lastPoint3d;

        /// <summary>
        /// The lookup goes to the cache first, then the open documents, then the file on disk, and
        /// whichever result is found is cached. Because keys are compared as exact strings, two
        /// spellings of one path give two entries.
        /// </summary>
        static Database GetDatabase(string xreffilename)
        {
            if (_DatabaseDictionary.ContainsKey(xreffilename))
                return _DatabaseDictionary[xreffilename];

            foreach (Document item in Bricscad.ApplicationServices.Application.DocumentManager)
            {

                if (item.Database.Filename == xreffilename)
                {
                    _DatabaseDictionary.Add(xreffilename, item.Database);
                    return item.Database;

                }

            }
            // The database is created without default objects or a document, then filled from the
            // file opened for shared read and write.
            Database database = new Database(false, true);
            database.ReadDwgFile(xreffilename, FileShare.ReadWrite, true, null);
            _DatabaseDictionary.Add(xreffilename, database);
            return database;

        }
        /// <summary>
        /// Nothing happens unless copies were picked, so the database cache is kept while no copy
        /// exists.
        /// </summary>
        static void CleanUp(Document document)
        {
            //delete the picked up objects
            if (_Pickedlist != null && _Pickedlist.Count > 0)
            {
                try
                {
                    // The copies are erased in a transaction of the document whose lock mode
                    // changes.
                    using (Transaction tr = document.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId id in _Pickedlist)
                        {
                            // The third argument opens erased objects too, so an id erased earlier
                            // does not throw here, and it is not erased a second time.
                            DBObject obj = tr.GetObject(id, OpenMode.ForWrite, true);
                            if (!obj.IsErased)
                                obj.Erase();
                        }
                        tr.Commit();
                    }

                    // A database that belongs to an open document is owned by that document and
                    // left alone; only databases read from disk are disposed.
                    foreach (Database database in _DatabaseDictionary.Values)
                    {
                        bool found = false;
                        foreach (Document doc in Bricscad.ApplicationServices.Application.DocumentManager)
                        {
                            if (database == doc.Database)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            database.Dispose();
                    }
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    // Both collections are emptied even when erasing or disposing threw, so the
                    // next command starts with an empty list and cache.
                    _Pickedlist.Clear();//clear the list
                    _DatabaseDictionary.Clear();
                }

            }
        }
        /// <summary>
        /// The handle text is read as hexadecimal, so "1A" gives 26. No id is created when the
        /// handle is not found.
        /// </summary>
        static ObjectId GetEntityId(string hexHandle, Database db)
        {
            long handleVal = Convert.ToInt64(hexHandle, 16);
            return db.GetObjectId(false, new Handle(handleVal), 0);
        }

        /// <summary>
        /// A keyword prompt defaults to the choice matching _xlayer, and pressing Enter returns
        /// None, which leaves the setting as it was. On OK, choosing the first keyword sets _xlayer
        /// and any other choice clears it, and 1 or 0 is written as a DWORD under the current
        /// user's key, which is created if missing.
        /// </summary>
        [CommandMethod("JTBPLUGINS", "XOFFSETLAYER", CommandFlags.Modal)]
        public static void XrefOffsetLayer()
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptKeywordOptions keyOps = new PromptKeywordOptions(global::Text.StringTable.LoadString04());
            keyOps.AllowNone = true;
            keyOps.Keywords.Add(global::Text.StringTable.LoadString05());
            keyOps.Keywords.Add(global::Text.StringTable.LoadString06());
            keyOps.Keywords.Default = (_xlayer) ? global::Text.StringTable.LoadString05() : global::Text.StringTable.LoadString06();

            PromptResult res = ed.GetKeywords(keyOps);

            if (res.Status == PromptStatus.OK)
            {
                _xlayer = res.StringResult == global::Text.StringTable.LoadString05();

                RegistryKey key = Registry.CurrentUser.CreateSubKey(global::Text.StringTable.LoadString07());

                key.SetValue(global::Text.StringTable.LoadString08(), (_xlayer) ? 1 : 0, RegistryValueKind.DWord);
                key.Close();
            }

        }
        #region CAD Version Validation
        /// <summary>
        /// Takes the first four characters of the system variable as a number, with a point for the
        /// decimal separator, and compares its whole part. When the value is missing or does not
        /// parse, the result is false.
        /// </summary>
        public static bool ValidCadVersion(double maxversion)
        {
            bool ok = false;
            string val = Bricscad.ApplicationServices.Application.GetSystemVariable(global::Text.StringTable.LoadString09()) as string;
            double cadver;
            // For example, a value starting "24.1" parses to 24.1, which floors to 24 and passes
            // for a maxversion of 25.
            if (!string.IsNullOrEmpty(val) && double.TryParse(val.Substring(0, 4), NumberStyles.Float, CultureInfo.InvariantCulture, out cadver) && Math.Floor(cadver) <= maxversion) ok = true;

            return ok;
        }
        #endregion
        internal static void InitializeApplication()
        {

            // When the version check fails, a message is shown and the method returns before any
            // handler is hooked, so nested picking never becomes active.
            if (!ValidCadVersion(25))
            {
                MessageBox.Show(global::Text.StringTable.LoadString10(), global::Text.StringTable.LoadString11(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            RegistryKey keyXO = Registry.CurrentUser.OpenSubKey(global::Text.StringTable.LoadString07());
            try
            {
                if (keyXO != null)
                {
                    // The setting defaults to 1 (on) when the value is missing. A value of another
                    // type makes the cast throw, which is swallowed and leaves _xlayer false.
                    _xlayer = (int)keyXO.GetValue(global::Text.StringTable.LoadString08(), 1) == 1;
                }
            }
            catch
            {
            }
            keyXO?.Close();

            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            int TDays = 0;
            // A passing check prints a licensed or trial-days message and sets TTcounter to -1,
            // which means no limit. A failing check resets TTcounter to 0 so the limited count
            // starts over.
            if (global::PluginHost.LicenseBootstrap.License.CheckLicenseOrTrial(false, ref TDays, false) == global::PluginHost.LicenseBootstrap.ValidStatus)
            {
                if (global::PluginHost.LicenseBootstrap.License.Licensed(false, false, true) == global::PluginHost.LicenseBootstrap.ValidStatus)
                    ed.WriteMessage(global::Text.StringTable.LoadString12());
                else
                    ed.WriteMessage(global::Text.StringTable.LoadString13() + TDays.ToString() + global::Text.StringTable.LoadString14());
                TTcounter = -1;
            }
            else
            {
                ed.WriteMessage(global::Text.StringTable.LoadString15());
                TTcounter = 0;
            }
            dBanner();
            DocumentCollection dm = Bricscad.ApplicationServices.Application.DocumentManager;

            // Before any document's lock mode changes, CleanUp erases the copies made so far,
            // using that document's transaction.
            dm.DocumentLockModeWillChange += delegate(object sender, DocumentLockModeWillChangeEventArgs e)
            {
                XrefOffsetApplication.CleanUp(e.Document);

            };
            // Documents opened later get the same command handlers as the documents already open.
            dm.DocumentCreated += delegate(object sender, DocumentCollectionEventArgs e)
            {
                XrefOffsetApplication.LoadCommands(e.Document);

            };

            foreach (Document doc in dm)
            {
                LoadCommands(doc);
            }




        }

        #region Command Management
        /// <summary>
        /// The banner text depends on the host version and is written to the active document's
        /// editor.
        /// </summary>
        private static void dBanner()
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            // Versions from 20.2.10 on take the first branch: the whole version is compared, part
            // by part, so 20.3.5 and 21.0.0 take it too, and 20.2.9 does not.
            if (Bricscad.ApplicationServices.Application.Version >= new Version(20, 2, 10))
            {
                doc.Editor.WriteMessage(global::Text.StringTable.LoadString16() + Bricscad.ApplicationServices.Application.Version.ToString() + global::Text.StringTable.LoadString17());

            }
            else
            {
                doc.Editor.WriteMessage(global::Text.StringTable.LoadString18() + Bricscad.ApplicationServices.Application.Version.ToString() + global::Text.StringTable.LoadString19());
            }
        }
        /// <summary>
        /// The banner is also printed once per document. Ended, cancelled and failed commands all
        /// go to Doc_CommandEnded, so the pick handlers are removed however a watched command
        /// finishes.
        /// </summary>
        static void LoadCommands(Document doc)
        {
            dBanner();
            doc.CommandWillStart += new CommandEventHandler(Doc_CommandWillStart);
            doc.CommandEnded += new CommandEventHandler(Doc_CommandEnded);
            doc.CommandCancelled += new CommandEventHandler(Doc_CommandEnded);
            doc.CommandFailed += new CommandEventHandler(Doc_CommandEnded);
        }
        /// <summary>
        /// Each removal builds a new delegate to the same static method, and such a delegate
        /// matches the one added earlier.
        /// </summary>
        static void UnLoadCommands(Document doc)
        {
            doc.CommandWillStart -= new CommandEventHandler(Doc_CommandWillStart);
            doc.CommandEnded -= new CommandEventHandler(Doc_CommandEnded);
            doc.CommandCancelled -= new CommandEventHandler(Doc_CommandEnded);
            doc.CommandFailed -= new CommandEventHandler(Doc_CommandEnded);
        }


        private static void Doc_CommandWillStart(object sender, CommandEventArgs e)
        {
            // Only the two commands whose global names come from the string table turn on nested
            // picking.
            if (e.GlobalCommandName == global::Text.StringTable.LoadString20() || e.GlobalCommandName == global::Text.StringTable.LoadString21())
            {
                Document doc = (Document)sender;
                doc.Editor.PromptForEntityEnding += new PromptForEntityEndingEventHandler(PromptForEntityEnding);
                doc.Editor.PromptForSelectionEnding += new PromptForSelectionEndingEventHandler(OnPromptForSelectionEnding);
                doc.Editor.PointMonitor += new PointMonitorEventHandler(PointMonitor);
            }
        }

        private static void Doc_CommandEnded(object sender, CommandEventArgs e)
        {
            // The handlers are removed for the same two commands, and the stored cursor point is
            // cleared so a later command cannot use a stale point.
            if (e.GlobalCommandName == global::Text.StringTable.LoadString20() || e.GlobalCommandName == global::Text.StringTable.LoadString21())
            {
                Document doc = (Document)sender;
                doc.Editor.PromptForEntityEnding -= new PromptForEntityEndingEventHandler(PromptForEntityEnding);
                doc.Editor.PromptForSelectionEnding -= new PromptForSelectionEndingEventHandler(OnPromptForSelectionEnding);
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(PointMonitor);
                _lastPoint3d = null;
            }
        }
        #endregion

        /// <summary>
        /// Set while ReplaceSelectedObject runs, so any re-entrant call of the entity handler
        /// during that time makes no second copy.
        /// </summary>
        static bool _busy = false;

        /// <summary>
        /// After a successful single-entity pick, the picked object is swapped for the copy
        /// GetEditObjectId makes at the same pick point. It stays unchanged when no copy is made.
        /// </summary>
        private static void PromptForEntityEnding(object sender, PromptForEntityEndingEventArgs e)
        {
            if (!_busy && e.Result.Status == PromptStatus.OK)
            {
                if (_Pickedlist == null)
                    _Pickedlist = new ObjectIdCollection();
                Editor ed = sender as Editor;

                ObjectId newId = GetEditObjectId(e.Result.ObjectId, ed, e.Result.PickedPoint);
                if (newId != ObjectId.Null)//we have new entity to open at first pick
                {
                    _busy = true;
                    SelectedObject newSelection = new SelectedObject(newId, SelectionMethod.NotSpecified, new IntPtr(-1));
                    e.ReplaceSelectedObject(newSelection);
                    _busy = false;
                }

            }
        }
        #region For AutoCAD AcquirePoint event simulation
        // Continuously monitor the mouse position and update
        // a Point3d member each time the mouse is moved.

        public static void PointMonitor(object sender, PointMonitorEventArgs e)
        {
            try
            {
                Editor ed = sender as Editor;
                if (ed == null)
                    return;

                // The inverse of the UCS-to-world matrix maps the world point into the current
                // UCS. Any failure is ignored and the previous point is kept.
                Matrix3d wcsToDcs = ed.CurrentUserCoordinateSystem.Inverse();

                _lastPoint3d = e.Context.ComputedPoint.TransformBy(wcsToDcs);
            }
            catch { }
        }
        public static void OnPromptForSelectionEnding(object sender, PromptForSelectionEndingEventArgs e)
        {
            // Only a selection of exactly one object is handled; selections of several objects
            // pass through unchanged.
            if (e.Selection != null && e.Selection.Count == 1)
            {
                Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
                ObjectId id = e.Selection.GetObjectIds()[0];
                // No cursor point has been recorded yet, so there is no place to pick at.
                if (!_lastPoint3d.HasValue)
                    return;
                Point3d lastpoint3d = _lastPoint3d.Value;
                SelectedObject so = e.Selection[0];
                // Copies are added with NotSpecified, so skipping that method keeps a copy from
                // being replaced again.
                if (so.SelectionMethods == SelectionMethod.NotSpecified)
                    return;

                ObjectId newId = GetEditObjectId(id, ed, lastpoint3d);
                if (newId != ObjectId.Null)//we have new entity to replace
                {
                    so = new SelectedObject(newId, SelectionMethod.NotSpecified, new IntPtr(-1));
                    // The copy is appended first and then index 0, the original object, is
                    // removed.
                    e.Add(so);
                    e.Remove(0);
                }
            }

        }
        #endregion

        /// <summary>
        /// Returns the id of a new copy, in the host database, of the entity nested under
        /// currentPoint inside the picked block reference or dimension. It returns ObjectId.Null
        /// when the pick is not such a container, the nested pick fails, the limit is reached, the
        /// target is text or not an entity, or anything throws.
        /// </summary>
        private static ObjectId GetEditObjectId(ObjectId id, Editor ed, Point3d currentPoint)
        {
            try
            {
                Database db = id.Database;//cuurent Host database

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);//validatig the input object


                    BlockReference blockreference = obj as BlockReference;
                    bool isDimension = obj is AlignedDimension
                    || obj is ArcDimension
                    || obj is DiametricDimension
                    || obj is Dimension
                    || obj is LineAngularDimension2
                    || obj is OrdinateDimension
                    || obj is Point3AngularDimension
                    || obj is RadialDimension
                    || obj is RadialDimensionLarge
                    || obj is RotatedDimension;


                    if (blockreference != null || isDimension)//drawing internall insert, xref or dimension
                    {
                        BlockTableRecord btr = null;
                        if (blockreference != null)
                        {
                            ObjectId blockRefId = blockreference.BlockTableRecord;
                            btr = tr.GetObject(blockRefId, OpenMode.ForRead) as BlockTableRecord;

                        }
                        if (btr != null || isDimension) //valid reference
                        {

                            // The nested pick runs at the given point without prompting, so the
                            // user picks only once.
                            PromptNestedEntityOptions pneo = new PromptNestedEntityOptions(global::Text.StringTable.LoadString22());
                            pneo.NonInteractivePickPoint = currentPoint;
                            pneo.UseNonInteractivePickPoint = true;
                            PromptNestedEntityResult pner = ed.GetNestedEntity(pneo);

                            if (pner.Status == PromptStatus.OK)
                            {

                                // The limit is checked only after a nested pick succeeds; when
                                // TTcounter is above _levelmax, a message is written and nothing
                                // is copied.
                                if (TTcounter > _levelmax)
                                {
                                    Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(global::Text.StringTable.LoadString23());
                                    tr.Commit();
                                    return ObjectId.Null;
                                }
                                else
                                {
                                    // A value of -1 (licensed or trial) is never incremented, so
                                    // the limit never applies.
                                    if (TTcounter > -1)
                                        TTcounter++;
                                }


                                ObjectId xobjId = pner.ObjectId;
                                ObjectId[] containersId = pner.GetContainers();

                                DBObject xObj = tr.GetObject(xobjId, OpenMode.ForRead);


                                // A picked polyline vertex is replaced by the polyline that owns
                                // it.
                                if (xObj is PolylineVertex3d || xObj is Vertex2d)
                                {
                                    xobjId = xObj.OwnerId;
                                    xObj = tr.GetObject(xobjId, OpenMode.ForRead);
                                }

                                // Text, multiline text and non-entities give no copy, although
                                // this pick has already been counted.
                                if (xObj is DBText || xObj is MText || !(xObj is Entity))
                                {//these object cannot edit as of now
                                    return ObjectId.Null;
                                }

                                Entity sobj = (Entity)xObj;

                                Entity entinCurrentDB = null;
                                ObjectId newId;
                                // Copies go into the host database's current space, which is
                                // opened for write.
                                BlockTableRecord curBTR = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                                // When the nested entity lives in the host database itself, as in
                                // the dimension case, a plain clone is appended to the current
                                // space.
                                if (sobj.Database == db)//for dimension
                                {
                                    entinCurrentDB = sobj.Clone() as Entity;
                                    curBTR.AppendEntity(entinCurrentDB);
                                    tr.AddNewlyCreatedDBObject(entinCurrentDB, true);

                                }
                                else
                                {
                                    // Otherwise the entity belongs to an xref database. That
                                    // drawing is fetched through GetDatabase by file name, the
                                    // entity is found again there by its handle, and then it is
                                    // deep-cloned into the current space. Ignore keeps host
                                    // records that have the same name.
                                    Database xdb = GetDatabase(sobj.Database.Filename);
                                    ObjectId sourceid = GetEntityId(sobj.Handle.ToString(), xdb);

                                    IdMapping idMap = new IdMapping();
                                    ObjectIdCollection ids = new ObjectIdCollection();
                                    ids.Add(sourceid);
                                    xdb.WblockCloneObjects(ids, curBTR.ObjectId, idMap, DuplicateRecordCloning.Ignore, false);
                                    newId = idMap.Lookup(sourceid).Value;
                                    entinCurrentDB = tr.GetObject(newId, OpenMode.ForWrite) as Entity;

                                }

                                if (entinCurrentDB == null)
                                    return ObjectId.Null;

                                try
                                {
                                    // A failure while copying the layer is reported, but the copy
                                    // is still kept.
                                    CopySourceLayer(sobj, entinCurrentDB, containersId, tr, tr);
                                }
                                catch (System.Exception ex)
                                {
                                    ed.WriteMessage(global::Text.StringTable.LoadString24() + ex.Message);
                                }
                                newId = entinCurrentDB.ObjectId;


                                try
                                {
                                    // With _xlayer set, the copy moves to the current layer.
                                    // Otherwise xdata is reduced only for copies taken from an
                                    // external reference.
                                    if (_xlayer)
                                    {
                                        entinCurrentDB.LayerId = db.Clayer;
                                    }
                                    else if (btr.IsFromExternalReference)
                                    {
                                        //remove extended entity data so it will no prompt for creating the layers
                                        StripXData(entinCurrentDB);
                                    }
                                }
                                catch (System.Exception)
                                {

                                }

                                // Each container's block transform is applied in the order
                                // GetContainers returns them. This moves the copy from its block's
                                // coordinates to where it appears in the host drawing.
                                foreach (ObjectId containerId in containersId)
                                {
                                    BlockReference br = tr.GetObject(containerId, OpenMode.ForRead) as BlockReference;
                                    if (br != null)
                                    {
                                        entinCurrentDB.TransformBy(br.BlockTransform);
                                    }
                                }

                                tr.Commit();
                                // The copy is recorded for CleanUp once it is committed, even when
                                // copying the layer failed.
                                _Pickedlist.Add(newId);

                                return newId;

                            }

                        }
                    }


                }
            }
            catch (System.Exception ex)
            {
                // The exception message is reported together with the product name read from the
                // assembly's file version info.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                string productName = fileVersionInfo.ProductName;
                ed.WriteMessage(global::Text.StringTable.LoadString25() + ex.Message + global::Text.StringTable.LoadString26() + productName + global::Text.StringTable.LoadString27());

                return ObjectId.Null;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// The second transaction argument is never used inside. The xref layer table is read in a
        /// transaction of its own, which stays open while the layer is looked up and cloned.
        /// </summary>
        private static void CopySourceLayer(Entity ent, Entity entInCurDB, ObjectId[] containersId, Transaction trCurDB, Transaction trXDB)
        {
            //get the source drawing environment
            Entity SourceEntity;

            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // The layer may come from a container instead of the entity; see GetLayerSourceEntity.
            SourceEntity = GetLayerSourceEntity(ent, containersId, trCurDB);

            //identify the layer in each selected objects...

            if (SourceEntity.LayerId == ent.LayerId)
            {
                // When the source has the entity's own layer, the copy keeps the layer it was
                // cloned with.
                return;
            }
            else
            {
                ed.WriteMessage(global::Text.StringTable.LoadString28() + SourceEntity.Layer);

                // When the copy and the source share a database, as in the dimension case, the
                // layer id is assigned directly.
                if (entInCurDB.Database == SourceEntity.Database)
                {//for dimension objects
                    entInCurDB.LayerId = SourceEntity.LayerId;
                    return;
                }

                Database xdb = GetDatabase(ent.Database.Filename);
                LayerTable lt;
                using (Transaction tr = xdb.TransactionManager.StartTransaction())
                {
                    lt = (LayerTable)tr.GetObject(xdb.LayerTableId, OpenMode.ForRead);

                    string layername = SourceEntity.Layer;
                    // When the name contains the separator string, only the text starting one
                    // character after its first occurrence is kept, which is the name looked up in
                    // the xref's own layer table.
                    if (layername.Contains(global::Text.StringTable.LoadString29()))
                        layername = layername.Substring(layername.IndexOf(global::Text.StringTable.LoadString29()) + 1);

                    // The layer record is cloned from the xref into the host layer table, and
                    // Ignore reuses a host layer that already has this name.
                    ObjectId sourceid = lt[layername];
                    IdMapping idMap = new IdMapping();
                    ObjectIdCollection ids = new ObjectIdCollection();
                    ids.Add(sourceid);
                    xdb.WblockCloneObjects(ids, entInCurDB.Database.LayerTableId, idMap, DuplicateRecordCloning.Ignore, false);
                    ObjectId newId = idMap.Lookup(sourceid).Value;
                    entInCurDB.LayerId = newId;
                }
            }
        }

        /// <summary>
        /// Returns the entity whose layer the copy should take. That is the entity itself unless it
        /// is on the layer named in the string table; in that case it is the first container not on
        /// that layer, or the entity when there is none.
        /// </summary>
        private static Entity GetLayerSourceEntity(Entity ent, ObjectId[] containersId, Transaction tr)
        {//to follow the Edit XREF Nested fucntionality and change the source entity with containing Xreff layer properties
            if (ent.Layer != global::Text.StringTable.LoadString30())
                return ent;

            if (containersId == null)
                return ent;

            for (int i = 0; i < containersId.Length; i++)
            {
                ObjectId item = containersId[i];
                Entity itemEnt = (Entity)tr.GetObject(item, OpenMode.ForRead);
                if (itemEnt.Layer != global::Text.StringTable.LoadString30())
                    return itemEnt;
            }

            return ent;
        }

        /// <summary>
        /// Only entries with type code 1001, the application-name code, are kept, and the reduced
        /// buffer is written back. Objects without xdata are left unchanged.
        /// </summary>
        static void StripXData(DBObject obj)
        {
            ResultBuffer rb = obj.XData;
            if (rb == null)
                return;

            ResultBuffer cleanRB = new ResultBuffer();
            ResultBufferEnumerator mnum = rb.GetEnumerator();
            while (mnum.MoveNext())
            {
                TypedValue tv = mnum.Current;
                if (tv.TypeCode == 1001)
                {
                    cleanRB.Add(tv);
                }
            }

            obj.XData = cleanRB;

        }

    }

#pragma warning restore IDE1006 // Naming Styles
}
