// Stand-in for COM's reference release (System.Runtime.InteropServices.Marshal.ReleaseComObject).
// The Excel stand-in holds plain objects, which have nothing to release, and Mono's own Marshal
// throws for any object that is not a COM object. With the real interop assemblies this project
// is not referenced and the runtime's Marshal is used again.
namespace AddIn
{
    public static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            return 0;
        }
    }
}
