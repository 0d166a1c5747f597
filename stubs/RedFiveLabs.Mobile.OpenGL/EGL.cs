// Replaces the EGL class of the RedFiveLabs.Mobile.OpenGL wrapper, which can't be had: the members
// that SpaceShip3D calls, handed on to Mesa's libEGL. EGL's handles are pointers while this API
// carries them as int, so they are kept in a table and handed out as small ints, 0 meaning none.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RedFiveLabs.Mobile.OpenGL
{
    public static class EGL
    {
        const string Lib = "libEGL.so.1";

        public const int EGL_NOT_INITIALIZED = 0x3001;
        public const int EGL_BAD_ACCESS = 0x3002;
        public const int EGL_BAD_ALLOC = 0x3003;
        public const int EGL_BAD_ATTRIBUTE = 0x3004;
        public const int EGL_BAD_CONFIG = 0x3005;
        public const int EGL_BAD_CONTEXT = 0x3006;
        public const int EGL_BAD_CURRENT_SURFACE = 0x3007;
        public const int EGL_BAD_DISPLAY = 0x3008;
        public const int EGL_BAD_MATCH = 0x3009;
        public const int EGL_BAD_NATIVE_PIXMAP = 0x300A;
        public const int EGL_BAD_NATIVE_WINDOW = 0x300B;
        public const int EGL_BAD_PARAMETER = 0x300C;
        public const int EGL_BAD_SURFACE = 0x300D;
        public const int EGL_BUFFER_SIZE = 0x3020;
        public const int EGL_DEPTH_SIZE = 0x3025;
        public const int EGL_NONE = 0x3038;
        public const int EGL_VENDOR = 0x3053;
        public const int EGL_VERSION = 0x3054;

        static List<IntPtr> handles = new List<IntPtr>();

        static int Handle(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
                return 0;
            if (!handles.Contains(pointer))
                handles.Add(pointer);
            return handles.IndexOf(pointer) + 1;
        }

        static IntPtr Pointer(int handle)
        {
            return handle == 0 ? IntPtr.Zero : handles[handle - 1];
        }

        /// <summary>
        /// A display of 0 is EGL_DEFAULT_DISPLAY; on X11 the window is not needed here.
        /// </summary>
        public static int GetDisplay(int window, int display)
        {
            return Handle(eglGetDisplay((IntPtr)display));
        }

        public static int Initialize(int display, ref int major, ref int minor)
        {
            return eglInitialize(Pointer(display), ref major, ref minor);
        }

        public static int ChooseConfig(int display, int[] attribList, ref int config, int configSize, ref int numConfig)
        {
            IntPtr[] configs = new IntPtr[Math.Max(configSize, 1)];
            int ret = eglChooseConfig(Pointer(display), attribList, configs, configSize, ref numConfig);
            if (ret != 0 && numConfig > 0)
                config = Handle(configs[0]);
            return ret;
        }

        public static int CreateContext(int display, int config, int shareContext, int[] attribList)
        {
            return Handle(eglCreateContext(Pointer(display), Pointer(config), Pointer(shareContext), attribList));
        }

        public static int CreateWindowSurface(int display, int config, IntPtr window, int[] attribList)
        {
            return Handle(eglCreateWindowSurface(Pointer(display), Pointer(config), window, attribList));
        }

        public static int MakeCurrent(int display, int draw, int read, int context)
        {
            return eglMakeCurrent(Pointer(display), Pointer(draw), Pointer(read), Pointer(context));
        }

        public static int SwapBuffers(int display, int surface)
        {
            return eglSwapBuffers(Pointer(display), Pointer(surface));
        }

        public static string QueryString(int display, int name)
        {
            return Marshal.PtrToStringAnsi(eglQueryString(Pointer(display), name));
        }

        [DllImport(Lib, EntryPoint = "eglGetError")]
        public static extern int GetError();

        [DllImport(Lib)] static extern IntPtr eglGetDisplay(IntPtr display);
        [DllImport(Lib)] static extern int eglInitialize(IntPtr display, ref int major, ref int minor);
        [DllImport(Lib)] static extern int eglChooseConfig(IntPtr display, int[] attribList, [Out] IntPtr[] configs, int configSize, ref int numConfig);
        [DllImport(Lib)] static extern IntPtr eglCreateContext(IntPtr display, IntPtr config, IntPtr shareContext, int[] attribList);
        [DllImport(Lib)] static extern IntPtr eglCreateWindowSurface(IntPtr display, IntPtr config, IntPtr window, int[] attribList);
        [DllImport(Lib)] static extern int eglMakeCurrent(IntPtr display, IntPtr draw, IntPtr read, IntPtr context);
        [DllImport(Lib)] static extern int eglSwapBuffers(IntPtr display, IntPtr surface);
        [DllImport(Lib)] static extern IntPtr eglQueryString(IntPtr display, int name);
    }
}
