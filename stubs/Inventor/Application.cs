// Stand-in for the Inventor interop: the application, its ribbons, commands and transient objects,
// with only the members that the add-in and the example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandID);
        object Automation { get; }
    }

    public class ApplicationAddInSite { public Application Application; public ApplicationAddIn Parent; }
    public class ApplicationAddIn { public string ClientId; }

    public class Application
    {
        public UserInterfaceManager UserInterfaceManager = new UserInterfaceManager();
        public Document ActiveDocument;
        public string StatusBarText;
        public CommandManager CommandManager;
        public TransientObjects TransientObjects = new TransientObjects();
        public TransientGeometry TransientGeometry = new TransientGeometry();
        public Documents Documents = new Documents();
        public Application() { CommandManager = new CommandManager(this); }
    }

    /// <summary>1-based, as Inventor's collections are.</summary>
    public class Items<T> : List<T> { public new T this[int index] => base[index - 1]; }

    public class UiItem { public string DisplayName, InternalName; }

    /// <summary>Looked up by internal name; an unknown name throws, as in Inventor.</summary>
    public class ByName<T> : List<T> where T : UiItem
    {
        public T this[string internalName] => Find(x => x.InternalName == internalName) ?? throw new ArgumentException(internalName);
    }

    public class UserInterfaceManager
    {
        public ByName<Ribbon> Ribbons = new ByName<Ribbon>();
        public UserInterfaceManager()
        {
            foreach (var n in new[] { "Part", "Assembly", "Drawing", "Presentation", "ZeroDoc" })
                Ribbons.Add(new Ribbon { InternalName = n });
        }
    }

    public class Ribbon : UiItem { public RibbonTabs RibbonTabs = new RibbonTabs(); }

    public class RibbonTabs : ByName<RibbonTab>
    {
        public RibbonTab Add(string displayName, string internalName, string clientId, string targetTab, bool insertBefore, bool contextual)
        {
            // This stub ignores clientId, targetTab, insertBefore and contextual and always
            // appends the tab; Inventor places it relative to targetTab.
            var tab = new RibbonTab { DisplayName = displayName, InternalName = internalName, Parent = this };
            Add(tab);
            return tab;
        }
    }

    public class RibbonTab : UiItem
    {
        public RibbonTabs Parent;
        public RibbonPanels RibbonPanels = new RibbonPanels();
        public void Delete() { Parent.Remove(this); }
    }

    public class RibbonPanels : ByName<RibbonPanel>
    {
        public RibbonPanel Add(string displayName, string internalName, string clientId, string targetPanel, bool insertBefore)
        {
            var panel = new RibbonPanel { DisplayName = displayName, InternalName = internalName };
            Add(panel);
            return panel;
        }
    }

    public class RibbonPanel : UiItem { public CommandControls CommandControls = new CommandControls(); }

    public class CommandControls : List<ButtonDefinition> { public void AddButton(ButtonDefinition definition) { Add(definition); } }

    public class NameValueMap { }
    public delegate void ButtonExecuteHandler(NameValueMap context);

    public class ButtonDefinition : UiItem
    {
        public event ButtonExecuteHandler OnExecute;
        public void Execute() { OnExecute?.Invoke(new NameValueMap()); }
    }

    public enum CommandTypesEnum { kQueryOnlyCmdType }
    public enum SelectionFilterEnum { kPartFaceCylindricalFilter }

    public class ControlDefinitions
    {
        public ButtonDefinition AddButtonDefinition(string displayName, string internalName, CommandTypesEnum classification,
            string clientId, string descriptionText, string toolTipText, object standardIcon, object largeIcon)
        {
            return new ButtonDefinition { DisplayName = displayName, InternalName = internalName };
        }
    }

    public class CommandManager
    {
        private readonly Application mApp;
        public CommandManager(Application app) { mApp = app; }
        public ControlDefinitions ControlDefinitions = new ControlDefinitions();

        /// <summary>Picks the active document's first cylindrical face; null (a cancel) when it has none.</summary>
        public object Pick(SelectionFilterEnum filter, string prompt)
        {
            // Unlike Inventor's Pick, which waits for the user to select an entity that passes the
            // filter, this stub ignores filter and prompt. It returns at once with the first face
            // whose Geometry is not null.
            return mApp.ActiveDocument?.ComponentDefinition?.Faces?.FirstOrDefault(f => f.Geometry != null);
        }
    }

    public class ObjectCollection : Items<object> { }
    public class TransientObjects { public ObjectCollection CreateObjectCollection(object seed) { return new ObjectCollection(); } }
    public class Point { public double X, Y, Z; }
    public class TransientGeometry { public Point CreatePoint2d(double x, double y) { return new Point { X = x, Y = y }; } }
}
