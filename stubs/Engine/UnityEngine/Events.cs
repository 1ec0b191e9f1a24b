// Engine stand-in: UnityEvent with its persistent calls (set by the scene, cloned with it) and
// runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName = "";
        public object argument;

        internal void Invoke(object dynamicArgument, bool hasDynamic)
        {
            if (!target)
                return;
            // A method without parameters takes no argument from any event, as in the inspector's
            // void mode; one with a parameter is preferred.
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).OrderByDescending(m => m.GetParameters().Length))
            {
                if (method.Name != methodName)
                    continue;
                int count = method.GetParameters().Length;
                if (count == 0 && argument == null)
                {
                    Run(method, new object[0]);
                    return;
                }
                if (count == 1 && (argument != null || hasDynamic))
                {
                    object value = argument ?? dynamicArgument;
                    Type wanted = method.GetParameters()[0].ParameterType;
                    if (value == null ? !wanted.IsValueType : wanted.IsInstanceOfType(value))
                    {
                        Run(method, new[] { value });
                        return;
                    }
                }
            }
            // Here a call with no fitting public method throws; Unity drops a persistent call it
            // cannot bind and runs the rest.
            throw new MissingMethodException(target.GetType().Name, methodName);
        }

        void Run(MethodInfo method, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        // Scene side: a call to a public method of target, with a fixed argument or the event's own.
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                call.Invoke(null, false);
            foreach (UnityAction listener in listeners.ToArray())
                listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                call.Invoke(arg0, true);
            foreach (UnityAction<T0> listener in listeners.ToArray())
                listener(arg0);
        }
    }
}
