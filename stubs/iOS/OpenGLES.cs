// Stand-in for the OpenGLES namespace of the iOS host: EAGLContext, the GL context that is current
// on each thread (the game draws through MonoGame's own GL context here).
namespace OpenGLES
{
    public class EAGLContext
    {
        [System.ThreadStatic]
        static EAGLContext current;

        /// <summary>The context made current on the calling thread, or null.</summary>
        public static EAGLContext CurrentContext => current;

        public static bool SetCurrentContext(EAGLContext context)
        {
            current = context;
            return true;
        }
    }
}
