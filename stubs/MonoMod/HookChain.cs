// Stand-in for MonoMod.RuntimeDetour: chains the hooks of a game method as the loader does, for the
// On.* events and for Hook alike. The last hook added runs first; its orig runs the one added
// before it, and the first one's orig runs the method's own body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MonoMod.RuntimeDetour
{
    public static class HookChain
    {
        static readonly Dictionary<string, List<Delegate>> hooks = new();
        static readonly Dictionary<Type, Func<Func<object[], object>, Delegate>> wrappers = new();

        public static void Add(string method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out List<Delegate> list)) hooks[method] = list = new List<Delegate>();
            list.Add(hook);
        }

        public static void Remove(string method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out List<Delegate> list)) list.Remove(hook);
        }

        /// <summary>Runs the method's chain with these arguments; body is the game method's own code.</summary>
        public static object Run(string method, Delegate body, params object[] args) =>
            Call(hooks.TryGetValue(method, out List<Delegate> list) ? list.ToArray() : new Delegate[0], body, args);

        static object Call(Delegate[] chain, Delegate body, object[] args)
        {
            if (chain.Length == 0) return Invoke(body, args);
            Delegate hook = chain[chain.Length - 1];
            Delegate[] below = chain.Take(chain.Length - 1).ToArray();
            Delegate orig = Wrap(hook.Method.GetParameters()[0].ParameterType, a => Call(below, body, a));
            return Invoke(hook, args.Prepend(orig).ToArray());
        }

        static object Invoke(Delegate d, object[] args)
        {
            try { return d.DynamicInvoke(args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>Makes a delegate of the orig type that passes its arguments on to next.</summary>
        static Delegate Wrap(Type origType, Func<object[], object> next)
        {
            if (!wrappers.TryGetValue(origType, out var make))
            {
                MethodInfo invoke = origType.GetMethod("Invoke");
                ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                ParameterExpression f = Expression.Parameter(typeof(Func<object[], object>));
                Expression call = Expression.Invoke(f, Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                if (invoke.ReturnType != typeof(void)) call = Expression.Convert(call, invoke.ReturnType);
                wrappers[origType] = make = Expression.Lambda<Func<Func<object[], object>, Delegate>>(Expression.Lambda(origType, call, ps), f).Compile();
            }
            return make(next);
        }
    }

    /// <summary>A manual hook: adds to to from's chain. to's first parameter is its own orig delegate type.</summary>
    public class Hook
    {
        public Hook(MethodBase from, MethodInfo to) =>
            HookChain.Add(from.DeclaringType.Name + "." + from.Name, to.CreateDelegate(Expression.GetDelegateType(
                to.GetParameters().Select(p => p.ParameterType).Append(to.ReturnType).ToArray())));
    }
}
