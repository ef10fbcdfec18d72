// Stand-in of the BepInEx mod loader: the plug-in attribute it looks for and the plug-in base class.
using System;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name;

        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
    }
}
