/*
 * Exposes the library version as a compile-time string constant.
 */
namespace MaterialUI
{
    public static class MaterialUIVersion
    {       
        public const string currentVersion = "1.1.6";
    }
}
