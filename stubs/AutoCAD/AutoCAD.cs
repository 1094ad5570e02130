// A plain stand-in for AutoCAD, a CAD system that can't be had here: only the API members that
// the loader calls, plus what the host's side needs to drive them. It draws nothing and loads no
// native module; it records what reaches it so that a caller can read it back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DynamicLinker
    {
        /// <summary>
        /// Defaults to 1033 unless a caller sets it, whereas in AutoCAD the value comes from the
        /// language of the installed product.
        /// </summary>
        public int ProductLcid { get; set; } = 1033;
        public List<string> LoadedModules { get; } = new List<string>();

        /// <summary>
        /// Only records the file name and ignores both flags, whereas AutoCAD loads the named
        /// native module into the process.
        /// </summary>
        public void LoadModule(string fileName, bool printIt, bool asCmd)
        {
            LoadedModules.Add(fileName);
        }
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public static class Application
    {
        /// <summary>
        /// Defaults to 24.0 here, whereas AutoCAD reports the release that is actually running.
        /// </summary>
        public static Version Version { get; set; } = new Version(24, 0);
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class Document
    {
        public List<string> SentStrings { get; } = new List<string>();

        /// <summary>
        /// Only appends the string and ignores all three flags, whereas AutoCAD queues the string
        /// on the document's command line to run as typed input.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollection
    {
        private readonly List<Document> m_Documents = new List<Document>();

        public event DocumentCollectionEventHandler DocumentCreated;
        public int Count { get { return m_Documents.Count; } }
        public Document MdiActiveDocument { get; private set; }

        // Opens a new drawing: adds it, makes it active and raises DocumentCreated.
        public Document Open()
        {
            Document doc = new Document();
            m_Documents.Add(doc);
            MdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs());
            return doc;
        }
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public static class RibbonServices
    {
        // Null until the host creates the palette set.
        public static RibbonPaletteSet RibbonPaletteSet { get; private set; }
        public static event EventHandler RibbonPaletteSetCreated;

        public static void CreateRibbonPaletteSet()
        {
            RibbonPaletteSet = new RibbonPaletteSet();
            RibbonPaletteSetCreated?.Invoke(null, EventArgs.Empty);
        }
    }

    public class RibbonPaletteSet
    {
        public Autodesk.Windows.RibbonControl RibbonControl { get; } = new Autodesk.Windows.RibbonControl();
        public event EventHandler Loaded;

        public void Load()
        {
            Loaded?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Large }

    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();

        public RibbonTab FindTab(string id)
        {
            return Tabs.FirstOrDefault(tab => tab.Id == id);
        }

        public RibbonPanel FindPanel(string id, bool activeTabOnly)
        {
            return Tabs.Where(tab => !activeTabOnly || tab.IsActive)
                       .SelectMany(tab => tab.Panels)
                       .FirstOrDefault(panel => panel.Source != null && panel.Source.Id == id);
        }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsActive { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();

        // The stand-in's tabs carry no aliases.
        public Collection<string> GetAlias()
        {
            return new Collection<string>();
        }
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Collection<RibbonButton> Items { get; } = new Collection<RibbonButton>();
    }

    public class RibbonButton
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        // Images and orientation are WPF values, held as object since Mono has no WPF.
        public object Image { get; set; }
        public object LargeImage { get; set; }
        public object Orientation { get; set; }
        public RibbonItemSize Size { get; set; }
        public System.Windows.Input.ICommand CommandHandler { get; set; }
        public object ToolTip { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }
        public string Command { get; set; }
        public string Content { get; set; }
        public Uri HelpSource { get; set; }
        public string HelpTopic { get; set; }
    }
}
