using System;
using System.Reflection.Emit;

namespace PriroTia.Common
{
    /// <summary>
    /// Size is the managed size from the sizeof IL opcode, padding included. It is computed once
    /// per T when the class is first used.
    /// </summary>
    public static class StructEx<T> where T : struct
    {
        public static readonly int Size;

        static StructEx()
        {
            var method = new DynamicMethod("SizeOfType", typeof(int), new Type[] { });

            var gen = method.GetILGenerator();

            gen.Emit(OpCodes.Sizeof, typeof(T));
            gen.Emit(OpCodes.Ret);

            Size = (int)method.Invoke(null, null);
        }
    }
}
