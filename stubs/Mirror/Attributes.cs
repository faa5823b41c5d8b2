// Stand-in for the networking library's attributes. Its build step is not here: remote calls run in
// place (host mode), and SyncVar hooks are fired by NetworkSync, which watches the fields.
using System;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SceneAttribute : UnityEngine.PropertyAttribute { }

    public interface NetworkMessage { }
    public enum SceneOperation : byte { Normal, LoadAdditive, UnloadAdditive }
    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
    }
}
