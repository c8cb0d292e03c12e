// Stand-in for the CAD's application API (Bricscad.ApplicationServices): the application, its
// documents and their command events. The host program (Host.cs) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>There is no COM here, so there is no automation object.</summary>
        public static object AcadApplication => null;

        public static Version Version { get; internal set; } = new Version(25, 0, 0);

        /// <summary>Answers the version variable ACADVER as MAJOR.MINOR with a suffix, as the CAD does.</summary>
        public static object GetSystemVariable(string name)
        {
            return name.Equals("ACADVER", StringComparison.OrdinalIgnoreCase) ? Version.Major + "." + Version.Minor + "s" : null;
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public delegate void DocumentLockModeWillChangeEventHandler(object sender, DocumentLockModeWillChangeEventArgs e);

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public class DocumentLockModeWillChangeEventArgs : DocumentCollectionEventArgs
    {
        internal DocumentLockModeWillChangeEventArgs(Document document) : base(document)
        {
        }
    }

    public class CommandEventArgs : EventArgs
    {
        internal CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; }
    }

    public class DocumentCollection : IEnumerable
    {
        readonly List<Document> documents = new List<Document>();

        public event DocumentLockModeWillChangeEventHandler DocumentLockModeWillChange;
        public event DocumentCollectionEventHandler DocumentCreated;

        public Document MdiActiveDocument { get; private set; }

        public IEnumerator GetEnumerator() => documents.GetEnumerator();

        /// <summary>Reads the drawing (none: a new empty one) into a new document and makes it the active one.</summary>
        internal void Open(string drawing)
        {
            Document document = new Document();
            if (drawing != null)
                document.Database.ReadDwgFile(drawing, FileShare.Read, true, null);
            documents.Add(document);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(document));
            MdiActiveDocument = document;
        }

        internal void LockModeWillChange(Document document)
        {
            DocumentLockModeWillChange?.Invoke(this, new DocumentLockModeWillChangeEventArgs(document));
        }
    }

    public class Document
    {
        internal Document()
        {
            Editor = new Editor(this);
        }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        public event CommandEventHandler CommandCancelled;
        public event CommandEventHandler CommandFailed;

        public Database Database { get; } = new Database(false, true);
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;

        /// <summary>
        /// Runs a command as the CAD does: the document is locked, the command starts, ends (or is
        /// cancelled when the body answers false, or fails when it throws), and is unlocked.
        /// </summary>
        internal void RunCommand(string name, Func<bool> body)
        {
            CommandEventArgs args = new CommandEventArgs(name.ToUpperInvariant());
            Application.DocumentManager.LockModeWillChange(this);
            CommandWillStart?.Invoke(this, args);
            try
            {
                (body() ? CommandEnded : CommandCancelled)?.Invoke(this, args);
            }
            catch (Exception e)
            {
                Console.Write("\n; error: " + (e.InnerException ?? e).Message);
                CommandFailed?.Invoke(this, args);
            }
            Application.DocumentManager.LockModeWillChange(this);
        }
    }
}
