using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace PriroTia.Common
{
    public static class MethodInfoEx
    {
        private static readonly ModuleBuilder _delegateModule = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("PriroTia.Common.Delegates"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("Delegates");

        private static readonly ConcurrentDictionary<MethodInfo, Type> _delegateTypes = new();

        /// <summary>
        /// Gets the method that called the method calling this one. False when the stack is not
        /// that deep. Inlining by the JIT can hide frames.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetCallerMethod(out MethodBase method)
        {
            // Frame 0 is this method and frame 1 its caller, so frame 2 is the caller's caller.
            method = new StackFrame(2, false).GetMethod();
            return method != null;
        }

        /// <summary>
        /// Builds a non-generic delegate type with the method's parameters and return type, without
        /// the instance. It is non-generic so Marshal.GetDelegateForFunctionPointer accepts it, and
        /// it is cached per method.
        /// </summary>
        public static Type GetDelegateType(MethodInfo method)
            => _delegateTypes.GetOrAdd(method, static m =>
            {
                var parameterTypes = m.GetParameters().Select(p => p.ParameterType).ToArray();

                lock (_delegateModule)
                {
                    var type = _delegateModule.DefineType($"{m.Name}Delegate_{Guid.NewGuid():N}",
                        TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(MulticastDelegate));

                    type.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                            CallingConventions.Standard, [typeof(object), typeof(IntPtr)])
                        .SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);

                    type.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual,
                            m.ReturnType, parameterTypes)
                        .SetImplementationFlags(MethodImplAttributes.Runtime | MethodImplAttributes.Managed);

                    return type.CreateType();
                }
            });
    }
}
