/*
 * Extension that reports whether a char equals any of the given chars; an empty list gives false.
 */
namespace Beltaro.FastSeller.Gerador.Util
{
    public static class CharExtension
    {
        public static bool InList(this char value, params char[] list)
        {
            foreach (var item in list)
            {
                if (value == item)
                    return true;
            }
            return false;
        }
    }
}
