// Stand-in of the BepInEx mod loader: the plug-in attribute it looks for and the plug-in base class.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
    }
}
