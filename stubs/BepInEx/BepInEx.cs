// Stand-in for the BepInEx plug-in loader's attribute and base class. The loader's own part (create the
// plug-in, call OnEnable) is played by the start and the tests.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public class BaseUnityPlugin { }
}
