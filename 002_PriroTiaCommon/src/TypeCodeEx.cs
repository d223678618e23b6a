using System;

namespace PriroTia.Common
{
    public static class TypeCodeEx
    {
        /// <summary>
        /// Floating types and decimal count as signed. Char and Boolean are neither signed nor
        /// unsigned.
        /// </summary>
        public static bool IsSignedNumber(this TypeCode code)
        {
            return code switch
            {
                TypeCode.SByte or TypeCode.Int16 or TypeCode.Int32 or TypeCode.Int64 or TypeCode.Single or TypeCode.Double or TypeCode.Decimal => true,
                _ => false,
            };
        }

        public static bool IsUnsignedNumber(this TypeCode code)
        {
            return code switch
            {
                TypeCode.Byte or TypeCode.UInt16 or TypeCode.UInt32 or TypeCode.UInt64 => true,
                _ => false,
            };
        }

        /// <summary>
        /// Instance methods win over extensions, so code.GetType() calls Object.GetType; call this
        /// as TypeCodeEx.GetType(code). Empty and DBNull give null, and undefined codes throw.
        /// </summary>
        public static Type GetType(this TypeCode code)
        {
            return code switch
            {
                TypeCode.Object => typeof(object),
                TypeCode.Boolean => typeof(bool),
                TypeCode.Char => typeof(char),
                TypeCode.SByte => typeof(sbyte),
                TypeCode.Byte => typeof(byte),
                TypeCode.Int16 => typeof(short),
                TypeCode.UInt16 => typeof(ushort),
                TypeCode.Int32 => typeof(int),
                TypeCode.UInt32 => typeof(uint),
                TypeCode.Int64 => typeof(long),
                TypeCode.UInt64 => typeof(ulong),
                TypeCode.Single => typeof(float),
                TypeCode.Double => typeof(double),
                TypeCode.Decimal => typeof(decimal),
                TypeCode.DateTime => typeof(DateTime),
                TypeCode.String => typeof(string),
                TypeCode.Empty or TypeCode.DBNull => null,
                _ => throw new ArgumentOutOfRangeException(nameof(code))
            };
        }

        /// <summary>
        /// Sizes are in bytes. Object and String are references, so they take pointer size, 8 in a
        /// 64-bit process. DateTime is stored as 64 bits and decimal takes 16. Empty and DBNull
        /// give 0, and undefined codes give -1.
        /// </summary>
        public static int GetTypeSize(this TypeCode code)
        {
            return code switch
            {
                TypeCode.Object => IntPtr.Size,
                TypeCode.Boolean => sizeof(bool),
                TypeCode.Char => sizeof(char),
                TypeCode.SByte => sizeof(sbyte),
                TypeCode.Byte => sizeof(byte),
                TypeCode.Int16 => sizeof(short),
                TypeCode.UInt16 => sizeof(ushort),
                TypeCode.Int32 => sizeof(int),
                TypeCode.UInt32 => sizeof(uint),
                TypeCode.Int64 => sizeof(long),
                TypeCode.UInt64 => sizeof(ulong),
                TypeCode.Single => sizeof(float),
                TypeCode.Double => sizeof(double),
                TypeCode.Decimal => sizeof(decimal),
                TypeCode.DateTime => sizeof(ulong),
                TypeCode.String => IntPtr.Size,
                TypeCode.Empty or TypeCode.DBNull => 0,
                _ => -1
            };
        }
    }
}
