// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>). Listeners added in code
// are runtime listeners; the calls a scene wires (see UnityEditor.Events.UnityEventTools) are
// persistent: Instantiate copies them and points them at the clone's objects, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    /// <summary>
    /// Each event keeps two kinds of calls. Persistent calls run first, through reflection, with
    /// their stored arguments or else the argument passed to Invoke. Runtime listeners run after
    /// them, from a snapshot of the list. CloneWith copies only the persistent calls and passes
    /// each target through remap.
    /// </summary>
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal class PersistentCall
        {
            public Object Target;
            public MethodInfo Method;
            public object[] Arguments;
        }

        internal readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() { return persistentCalls.Count; }

        public string GetPersistentMethodName(int index) { return persistentCalls[index].Method.Name; }

        public Object GetPersistentTarget(int index) { return persistentCalls[index].Target; }

        internal void AddPersistent(Delegate call, object[] arguments)
        {
            Object target = call.Target as Object;
            if (ReferenceEquals(target, null))
            {
                throw new ArgumentException("A persistent listener must be a method of a UnityEngine.Object.");
            }
            persistentCalls.Add(new PersistentCall { Target = target, Method = call.Method, Arguments = arguments });
        }

        internal UnityEventBase CloneWith(Func<Object, Object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (PersistentCall call in persistentCalls)
            {
                copy.persistentCalls.Add(new PersistentCall { Target = remap(call.Target), Method = call.Method, Arguments = call.Arguments });
            }
            return copy;
        }

        protected void InvokePersistent(object[] dynamicArguments)
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (call.Target == null)
                {
                    continue;
                }
                try
                {
                    call.Method.Invoke(call.Target, call.Arguments ?? dynamicArguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in calls.ToList())
            {
                call();
            }
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in calls.ToList())
            {
                call(arg0);
            }
        }
    }
}
