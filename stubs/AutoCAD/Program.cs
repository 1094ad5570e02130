// The stand-in's start: does AutoCAD's part in loading a plug-in (NETLOAD) and no more.
// Usage: AutoCAD.exe <plug-in dll> <id of the ribbon button to click>
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Assembly plugIn = Assembly.LoadFrom(args[0]);
            List<IExtensionApplication> apps = plugIn.GetTypes()
                .Where(type => typeof(IExtensionApplication).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .Select(type => (IExtensionApplication)Activator.CreateInstance(type))
                .ToList();
            foreach (IExtensionApplication app in apps) app.Initialize();

            RibbonServices.CreateRibbonPaletteSet();
            RibbonServices.RibbonPaletteSet.Load();
            Document doc = Application.DocumentManager.Open();

            // There is no ribbon window to click, so the button is looked up and its handler
            // called directly. First throws if no button has the given id, and a panel with a null
            // Source throws as well.
            Autodesk.Windows.RibbonButton button = RibbonServices.RibbonPaletteSet.RibbonControl.Tabs
                .SelectMany(tab => tab.Panels)
                .SelectMany(panel => panel.Source.Items)
                .First(item => item.Id == args[1]);
            button.CommandHandler.Execute(button);

            foreach (string module in SystemObjects.DynamicLinker.LoadedModules) Console.WriteLine("Module loaded: " + module);
            foreach (string command in doc.SentStrings) Console.WriteLine("Command line: " + command);

            foreach (IExtensionApplication app in apps) app.Terminate();
        }
    }
}
