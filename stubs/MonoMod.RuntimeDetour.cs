// Replacement of the detour library's Hook, which is not served here: it hands the detour on to
// Harmony (package Lib.Harmony). Only the shape that the plugin hooks: instance methods with no
// arguments and no result, hooked by a delegate (orig, self).
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.Hook");
        /// <summary>
        /// The applied hooks of each hooked method, the oldest first.
        /// </summary>
        private static readonly Dictionary<MethodBase, List<Hook>> chains = new Dictionary<MethodBase, List<Hook>>();
        /// <summary>
        /// Set just before the method is invoked to run its own code, so that the next call of the
        /// prefix lets it through.
        /// </summary>
        [ThreadStatic]
        private static bool runOriginal;

        private readonly MethodBase from;
        private readonly Delegate to;

        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
        }

        public void Apply()
        {
            if (!chains.TryGetValue(from, out List<Hook> chain))
            {
                chain = new List<Hook>();
                chains[from] = chain;
                harmony.Patch(from, new HarmonyMethod(typeof(Hook).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            chain.Add(this);
        }

        public void Undo()
        {
            chains[from].Remove(this);
        }

        private static bool Prefix(object __instance, MethodBase __originalMethod)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            Hook[] chain = chains[__originalMethod].ToArray();
            if (chain.Length == 0)
            {
                return true;
            }
            Call(chain, chain.Length - 1, __instance);
            return false;
        }

        /// <summary>
        /// Runs the hook at index with an orig that runs the one before it; the oldest hook's orig
        /// runs the method's own code.
        /// </summary>
        private static void Call(Hook[] chain, int index, object self)
        {
            if (index < 0)
            {
                runOriginal = true;
                chain[0].from.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
            Delegate to = chain[index].to;
            MethodInfo invoke = to.GetType().GetMethod("Invoke");
            Action<object> next = nextSelf => Call(chain, index - 1, nextSelf);
            Delegate orig = Delegate.CreateDelegate(invoke.GetParameters()[0].ParameterType, next.Target, next.Method);
            invoke.Invoke(to, BindingFlags.DoNotWrapExceptions, null, new object[] { orig, self }, null);
        }
    }
}
