// Stand-in for BepInEx, the plug-in loader: the plug-in attribute, the plug-in base class and its log.
using System;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Logging.ManualLogSource Logger { get; } = new();
    }

    namespace Logging
    {
        public class ManualLogSource
        {
            public void LogInfo(object data) => Debug.Log(data);
        }
    }
}
