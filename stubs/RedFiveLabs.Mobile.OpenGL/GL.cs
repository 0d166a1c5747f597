// Replaces the GL and GLU types of the RedFiveLabs.Mobile.OpenGL wrapper, which can't be had:
// the calls that SpaceShip3D makes, handed on to Mesa's OpenGL ES 1.1 (libGLESv1_CM), with enum
// values taken as uint. With no current context the calls do nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RedFiveLabs.Mobile.OpenGL
{
    public static class GL
    {
        const string Lib = "libGLESv1_CM.so.1";

        public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
        public const uint GL_COLOR_BUFFER_BIT = 0x4000;
        public const uint GL_ONE = 0x0001;
        internal const uint GL_TRIANGLES = 0x0004;
        public const uint GL_TRIANGLE_STRIP = 0x0005;
        public const uint GL_SRC_ALPHA = 0x0302;
        public const uint GL_ONE_MINUS_SRC_ALPHA = 0x0303;
        public const uint GL_DEPTH_TEST = 0x0B71;
        public const uint GL_BLEND = 0x0BE2;
        public const uint GL_PERSPECTIVE_CORRECTION_HINT = 0x0C50;
        internal const uint GL_UNPACK_ALIGNMENT = 0x0CF5;
        public const uint GL_TEXTURE_2D = 0x0DE1;
        public const uint GL_FASTEST = 0x1101;
        public const uint GL_NICEST = 0x1102;
        internal const uint GL_UNSIGNED_BYTE = 0x1401;
        public const uint GL_FLOAT = 0x1406;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_PROJECTION = 0x1701;
        internal const uint GL_RGB = 0x1907;
        internal const uint GL_LUMINANCE_ALPHA = 0x190A;
        public const uint GL_FLAT = 0x1D00;
        public const uint GL_REPLACE = 0x1E01;
        public const uint GL_MODULATE = 0x2100;
        public const uint GL_TEXTURE_ENV_MODE = 0x2200;
        public const uint GL_TEXTURE_ENV = 0x2300;
        internal const uint GL_LINEAR = 0x2601;
        internal const uint GL_TEXTURE_MAG_FILTER = 0x2800;
        internal const uint GL_TEXTURE_MIN_FILTER = 0x2801;
        public const uint GL_VERTEX_ARRAY = 0x8074;
        public const uint GL_NORMAL_ARRAY = 0x8075;
        public const uint GL_TEXTURE_COORD_ARRAY = 0x8078;

        /// <summary>
        /// GL reads a client array only at the draw, and callers change an array after passing it,
        /// so each array is pinned once and stays pinned: GL is given its address, not a copy.
        /// </summary>
        static Dictionary<float[], IntPtr> pinned = new Dictionary<float[], IntPtr>();

        static IntPtr Pin(float[] array)
        {
            IntPtr address;
            if (!pinned.TryGetValue(array, out address))
            {
                address = GCHandle.Alloc(array, GCHandleType.Pinned).AddrOfPinnedObject();
                pinned[array] = address;
            }
            return address;
        }

        public static void VertexPointer(int size, uint type, int stride, float[] pointer)
        {
            glVertexPointer(size, type, stride, Pin(pointer));
        }

        public static void TexCoordPointer(int size, uint type, int stride, float[] pointer)
        {
            glTexCoordPointer(size, type, stride, Pin(pointer));
        }

        internal static void NormalPointer(uint type, int stride, float[] pointer)
        {
            glNormalPointer(type, stride, Pin(pointer));
        }

        [DllImport(Lib)] static extern void glVertexPointer(int size, uint type, int stride, IntPtr pointer);
        [DllImport(Lib)] static extern void glTexCoordPointer(int size, uint type, int stride, IntPtr pointer);
        [DllImport(Lib)] static extern void glNormalPointer(uint type, int stride, IntPtr pointer);

        [DllImport(Lib, EntryPoint = "glClearColor")] public static extern void ClearColor(float red, float green, float blue, float alpha);
        [DllImport(Lib, EntryPoint = "glClearDepthf")] public static extern void ClearDepthf(float depth);
        [DllImport(Lib, EntryPoint = "glViewport")] public static extern void ViewPort(int x, int y, int width, int height);
        [DllImport(Lib, EntryPoint = "glEnable")] public static extern void Enable(uint cap);
        [DllImport(Lib, EntryPoint = "glDisable")] public static extern void Disable(uint cap);
        [DllImport(Lib, EntryPoint = "glClear")] public static extern void Clear(uint mask);
        [DllImport(Lib, EntryPoint = "glMatrixMode")] public static extern void MatrixMode(uint mode);
        [DllImport(Lib, EntryPoint = "glLoadIdentity")] public static extern void LoadIdentity();
        [DllImport(Lib, EntryPoint = "glOrthof")] public static extern void Orthof(float left, float right, float bottom, float top, float zNear, float zFar);
        [DllImport(Lib, EntryPoint = "glFrustumf")] internal static extern void Frustumf(float left, float right, float bottom, float top, float zNear, float zFar);
        [DllImport(Lib, EntryPoint = "glRotatef")] public static extern void Rotatef(float angle, float x, float y, float z);
        [DllImport(Lib, EntryPoint = "glTranslatef")] public static extern void Translatef(float x, float y, float z);
        [DllImport(Lib, EntryPoint = "glScalef")] public static extern void Scalef(float x, float y, float z);
        [DllImport(Lib, EntryPoint = "glPushMatrix")] public static extern void PushMatrix();
        [DllImport(Lib, EntryPoint = "glPopMatrix")] public static extern void PopMatrix();
        [DllImport(Lib, EntryPoint = "glBlendFunc")] public static extern void BlendFunc(uint sfactor, uint dfactor);
        [DllImport(Lib, EntryPoint = "glColor4f")] public static extern void Color4f(float red, float green, float blue, float alpha);
        [DllImport(Lib, EntryPoint = "glHint")] public static extern void Hint(uint target, uint mode);
        [DllImport(Lib, EntryPoint = "glShadeModel")] public static extern void ShadeModel(uint mode);
        [DllImport(Lib, EntryPoint = "glTexEnvf")] public static extern void TexEnvf(uint target, uint pname, float param);
        [DllImport(Lib, EntryPoint = "glBindTexture")] public static extern void BindTexture(uint target, uint texture);
        [DllImport(Lib, EntryPoint = "glEnableClientState")] public static extern void EnableClientState(uint array);
        [DllImport(Lib, EntryPoint = "glDisableClientState")] public static extern void DisableClientState(uint array);
        [DllImport(Lib, EntryPoint = "glDrawArrays")] public static extern void DrawArrays(uint mode, int first, int count);
        [DllImport(Lib, EntryPoint = "glGenTextures")] internal static extern void GenTextures(int n, ref uint textures);
        [DllImport(Lib, EntryPoint = "glTexParameterf")] internal static extern void TexParameterf(uint target, uint pname, float param);
        [DllImport(Lib, EntryPoint = "glPixelStorei")] internal static extern void PixelStorei(uint pname, int param);
        [DllImport(Lib, EntryPoint = "glTexImage2D")] internal static extern void TexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, byte[] pixels);
    }

    public static class GLU
    {
        /// <summary>
        /// Sets the projection to a perspective of fovy degrees, then leaves the modelview matrix
        /// current and reset.
        /// </summary>
        public static void Perspective(float fovy, float aspect, float zNear, float zFar)
        {
            float top = zNear * (float)Math.Tan(fovy * Math.PI / 360);
            // Unlike gluPerspective, which multiplies the current matrix by the perspective and
            // leaves the matrix mode alone, this switches to the projection matrix and resets it
            // first, then switches to and resets the modelview matrix, so any transform built
            // before the call is lost.
            GL.MatrixMode(GL.GL_PROJECTION);
            GL.LoadIdentity();
            GL.Frustumf(-top * aspect, top * aspect, -top, top, zNear, zFar);
            GL.MatrixMode(GL.GL_MODELVIEW);
            GL.LoadIdentity();
        }
    }
}
