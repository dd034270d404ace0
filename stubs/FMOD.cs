// Stand-in for FMOD Studio's Unity integration (FMOD, FMOD.Studio, FMODUnity): an event instance
// prints one line naming its event and where it plays when started, unless all events are muted;
// the runtime keeps each created instance until it is released.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public struct ATTRIBUTES_3D
    {
        public Vector3 position;
    }
}

namespace FMOD.Studio
{
    public struct EventInstance
    {
        internal string path;
        internal int handle;
        internal ATTRIBUTES_3D attributes;

        public void set3DAttributes(ATTRIBUTES_3D attributes) { this.attributes = attributes; }

        public void start()
        {
            if (!FMODUnity.RuntimeManager.muted) Console.WriteLine("FMOD: " + path + " at " + attributes.position);
        }

        public void release() { FMODUnity.RuntimeManager.instances.Remove(handle); }
    }
}

namespace FMODUnity
{
    /// <summary>Marks a field that holds an event path.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        internal static bool muted;
        /// <summary>The handles of the instances created and not yet released.</summary>
        internal static readonly HashSet<int> instances = new HashSet<int>();
        static int lastHandle;

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            instances.Add(++lastHandle);
            return new FMOD.Studio.EventInstance { path = path, handle = lastHandle };
        }
        public static void MuteAllEvents(bool muted) { RuntimeManager.muted = muted; }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody2D rigidbody = null)
        {
            return new FMOD.ATTRIBUTES_3D { position = go.transform.position };
        }
    }
}
