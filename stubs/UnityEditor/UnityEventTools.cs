// Stand-in for UnityEditor.Events.UnityEventTools: how the scenes (built by the host, as the editor
// would save them) wire buttons and sliders to the game's handlers as persistent calls.
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) { unityEvent.AddPersistent(call, null); }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) { unityEvent.AddPersistent(call, null); }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            unityEvent.AddPersistent(call, new object[] { argument });
        }
    }
}
