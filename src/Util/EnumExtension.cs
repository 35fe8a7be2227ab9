/*
 * Extension that reports whether an enum value equals any listed value. Enum.Equals also compares
 * types, so values of two enum types with the same number do not match.
 */
using System;

namespace Beltaro.FastSeller.Gerador.Util
{
    public static class EnumExtension
    {
        public static bool InList(this Enum value, params Enum[] list)
        {
            foreach (var item in list)
            {
                if(value.Equals(item))
                    return true;
            }
            return false;
        }
    }
}
