// Replaces the Content namespace of the RedFiveLabs.Mobile.OpenGL wrapper, which can't be had:
// textures decoded with System.Drawing, models in this library's own plain layout, and glFont
// fonts, all drawn through Mesa's OpenGL ES 1.1.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace RedFiveLabs.Mobile.OpenGL.Content
{
    public class Texture
    {
        public uint TextureID;
    }

    public static class FastTextureLoader
    {
        /// <summary>
        /// Decodes the image and uploads it as an RGB texture, bottom row first, with linear
        /// filtering and no mipmaps.
        /// </summary>
        public static Texture LoadTextureRGB(Stream stream)
        {
            using (Bitmap bitmap = new Bitmap(stream))
            {
                int width = bitmap.Width, height = bitmap.Height;
                byte[] pixels = new byte[width * height * 3];
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[width * 3];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    // GDI+ keeps blue first in each pixel.
                    for (int x = 0; x < row.Length; x += 3)
                    {
                        int i = (height - 1 - y) * row.Length + x;
                        pixels[i] = row[x + 2];
                        pixels[i + 1] = row[x + 1];
                        pixels[i + 2] = row[x];
                    }
                }
                bitmap.UnlockBits(data);
                return Upload(width, height, GL.GL_RGB, pixels);
            }
        }

        internal static Texture Upload(int width, int height, uint format, byte[] pixels)
        {
            Texture texture = new Texture();
            GL.GenTextures(1, ref texture.TextureID);
            GL.BindTexture(GL.GL_TEXTURE_2D, texture.TextureID);
            GL.TexParameterf(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, GL.GL_LINEAR);
            GL.TexParameterf(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MAG_FILTER, GL.GL_LINEAR);
            GL.PixelStorei(GL.GL_UNPACK_ALIGNMENT, 1);
            GL.TexImage2D(GL.GL_TEXTURE_2D, 0, (int)format, width, height, 0, format, GL.GL_UNSIGNED_BYTE, pixels);
            return texture;
        }
    }

    /// <summary>
    /// Triangles read as: int32 vertex count N, then N*3 float32 positions, N*3 float32 normals and
    /// N*2 float32 texture coordinates.
    /// </summary>
    public class Model
    {
        int count;
        float[] vertices;
        float[] normals;
        float[] texCoords;

        public static Model FromRaw(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            Model model = new Model();
            model.count = reader.ReadInt32();
            model.vertices = ReadFloats(reader, model.count * 3);
            model.normals = ReadFloats(reader, model.count * 3);
            model.texCoords = ReadFloats(reader, model.count * 2);
            return model;
        }

        internal static float[] ReadFloats(BinaryReader reader, int count)
        {
            float[] values = new float[count];
            for (int i = 0; i < count; i++)
                values[i] = reader.ReadSingle();
            return values;
        }

        /// <summary>
        /// The caller enables the vertex, normal and texture-coordinate arrays.
        /// </summary>
        public void Draw()
        {
            GL.VertexPointer(3, GL.GL_FLOAT, 0, vertices);
            GL.NormalPointer(GL.GL_FLOAT, 0, normals);
            GL.TexCoordPointer(2, GL.GL_FLOAT, 0, texCoords);
            GL.DrawArrays(GL.GL_TRIANGLES, 0, count);
        }
    }

    /// <summary>
    /// A glFont file: int32 texture (unused), width, height, first char, last char, int32 (unused);
    /// per char float32 dx, dy, tx1, ty1, tx2, ty2; then luminance-alpha texels.
    /// </summary>
    public class GLFont
    {
        Texture texture;
        int firstChar;
        int lastChar;
        float[] chars;
        float[] quad = new float[8];
        float[] quadTexCoords = new float[8];

        public static GLFont GLFontCreate(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            GLFont font = new GLFont();
            reader.ReadInt32();
            int width = reader.ReadInt32();
            int height = reader.ReadInt32();
            font.firstChar = reader.ReadInt32();
            font.lastChar = reader.ReadInt32();
            reader.ReadInt32();
            font.chars = Model.ReadFloats(reader, (font.lastChar - font.firstChar + 1) * 6);
            font.texture = FastTextureLoader.Upload(width, height, GL.GL_LUMINANCE_ALPHA, reader.ReadBytes(width * height * 2));
            return font;
        }

        /// <summary>
        /// Draws each character as a textured quad hanging below (x, y), scale pixels high and as
        /// wide as its shape gives, in the current colour; the caller sets up blending.
        /// </summary>
        public void DrawString(float x, float y, float scale, string text)
        {
            GL.BindTexture(GL.GL_TEXTURE_2D, texture.TextureID);
            GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_MODULATE);
            GL.EnableClientState(GL.GL_VERTEX_ARRAY);
            GL.EnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
            GL.VertexPointer(2, GL.GL_FLOAT, 0, quad);
            GL.TexCoordPointer(2, GL.GL_FLOAT, 0, quadTexCoords);
            foreach (char c in text)
            {
                if (c < firstChar || c > lastChar)
                    continue;
                int i = (c - firstChar) * 6;
                float width = scale * chars[i] / chars[i + 1];
                quad[0] = quad[2] = x;
                quad[4] = quad[6] = x + width;
                quad[1] = quad[5] = y;
                quad[3] = quad[7] = y - scale;
                quadTexCoords[0] = quadTexCoords[2] = chars[i + 2];
                quadTexCoords[4] = quadTexCoords[6] = chars[i + 4];
                quadTexCoords[1] = quadTexCoords[5] = chars[i + 3];
                quadTexCoords[3] = quadTexCoords[7] = chars[i + 5];
                GL.DrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
                x += width;
            }
        }
    }
}
