// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime API (the host program can't be had here):
// only the members that the plug-in uses.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// What the host calls when it loads and unloads a plug-in.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>
    /// Marks a static method as the command that a user runs by this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }
}
