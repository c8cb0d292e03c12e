// The host program: a small stand-in for the CAD, which can't be had here. It opens a drawing,
// reads typed commands from standard input and does the CAD's part for them: NETLOAD of a plug-in,
// the plug-in's commands, OPEN, and the object prompts of OFFSET and XLINE (it prints the object
// that the command goes on with and offsets nothing). QUIT or the end of input ends it.
// Start: mono Bricscad.exe [--version MAJOR.MINOR.BUILD] [drawing]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace Bricscad
{
    internal static class Host
    {
        static readonly List<IExtensionApplication> applications = new List<IExtensionApplication>();
        static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        static void Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "--version")
            {
                Application.Version = Version.Parse(args[1]);
                args = args.Skip(2).ToArray();
            }
            DocumentCollection documents = Application.DocumentManager;
            documents.Open(args.FirstOrDefault());
            while (true)
            {
                Console.Write("\nCommand: ");
                string line = Console.ReadLine();
                if (line == null)
                    break;
                string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string name = words[0].ToUpperInvariant(), argument = words.Length > 1 ? words[1].Trim().Trim('"') : null;
                if (name == "QUIT")
                    break;
                Document document = documents.MdiActiveDocument;
                Editor editor = document.Editor;
                ObjectId got = ObjectId.Null;
                Func<bool> body;
                if (name == "NETLOAD")
                    body = () => NetLoad(argument);
                else if (name == "OPEN")
                    body = () => { documents.Open(argument); return true; };
                else if (name == "OFFSET")
                    body = () =>
                    {
                        PromptEntityResult result = editor.GetEntity("Select object to offset");
                        got = result.Status == PromptStatus.OK ? result.ObjectId : ObjectId.Null;
                        return Show(result.Status != PromptStatus.Cancel, got);
                    };
                else if (name == "XLINE")
                    body = () =>
                    {
                        SelectionSet selection = editor.GetSelection("Select a line object");
                        got = selection?.FirstOrDefault()?.ObjectId ?? ObjectId.Null;
                        return Show(selection != null, got);
                    };
                else if (commands.ContainsKey(name))
                    body = () => { commands[name].Invoke(null, null); return true; };
                else
                {
                    Console.Write("\nUnknown command \"" + name + "\".");
                    continue;
                }
                document.RunCommand(name, body);
                if (got != ObjectId.Null)
                    Console.Write("\nObject " + got.Target.Handle + " is still in the drawing: " + (got.Target.IsErased ? "No" : "Yes"));
            }
            foreach (IExtensionApplication application in applications)
                application.Terminate();
        }

        /// <summary>Loads the plug-in, starts each of its extension applications and registers its commands.</summary>
        static bool NetLoad(string file)
        {
            Assembly assembly = Assembly.LoadFrom(file);
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                    foreach (CommandMethodAttribute attribute in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                        commands[attribute.GlobalName] = method;
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    IExtensionApplication application = (IExtensionApplication)Activator.CreateInstance(type);
                    applications.Add(application);
                    application.Initialize();
                }
            }
            return true;
        }

        /// <summary>Prints the object that the command goes on with: type, handle, layer, world points and xdata.</summary>
        static bool Show(bool answered, ObjectId id)
        {
            Entity entity = id.Target as Entity;
            if (entity == null)
            {
                Console.Write(answered ? "\nNothing selected." : "\n*Cancel*");
                return answered;
            }
            Line line = entity as Line;
            BlockReference reference = entity as BlockReference;
            string points = line != null ? " " + line.StartPoint + " " + line.EndPoint : reference != null ? " " + reference.Position : "";
            string xdata = entity.XData == null ? "" : " xdata " + string.Join(" ", entity.XData.Values);
            Console.Write("\n" + entity.GetType().Name + " " + entity.Handle + " on layer " + entity.Layer + points + xdata);
            return true;
        }
    }
}
