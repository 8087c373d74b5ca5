// Example host: does AutoCAD's part, and no more, on the AutoCAD stand-in in stubs/AutoCAD. It
// opens the drawing named by its first argument, loads the plug-in (ExtApp.Initialize), raises
// Idle and the application menu's Opening, prints what the plug-in added, then runs the commands
// read from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Plugin;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length > 0)
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Open(args[0], false);

        ExtApp plugin = new ExtApp();
        plugin.Initialize();
        Application.RaiseIdle();
        ComponentManager.ApplicationMenu.RaiseOpening();

        foreach (RibbonSplitButton button in ComponentManager.QuickAccessToolBar.Items.OfType<RibbonSplitButton>())
            Console.WriteLine("Toolbar: " + button.Text + ": " + string.Join(", ", button.Items.Select(item => item.Text)));
        foreach (ApplicationMenuItem menu in ComponentManager.ApplicationMenu.MenuContent.Items.OfType<ApplicationMenuItem>())
            Console.WriteLine("Menu: " + menu.Text + ": " + string.Join(", ", menu.Items.Select(item => item.Text)));

        Dictionary<string, MethodInfo> commands = typeof(ExtApp).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(method => method.GetCustomAttribute<CommandMethodAttribute>() != null)
            .ToDictionary(method => method.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            MethodInfo command;
            if (commands.TryGetValue(line.Trim(), out command))
                command.Invoke(null, null);
            else
                Console.WriteLine("Unknown command: " + line);
        }
        plugin.Terminate();
    }
}
