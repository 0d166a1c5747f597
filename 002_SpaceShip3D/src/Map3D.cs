/*
 * Loads the level mesh and its texture from embedded resources and draws them each frame in the
 * camera space Run sets up. The EGL vendor string chooses one of two texture resources and the
 * perspective-correction hint used with it.
 */
using System;
using System.IO;
using System.Reflection;

using RedFiveLabs.Mobile.OpenGL;
using RedFiveLabs.Mobile.OpenGL.Content;

namespace SpaceShip3D
{
    public class Map3D
    {
        /// <summary>
        /// Static, so constructing another Map3D replaces the texture and model shared by every
        /// instance.
        /// </summary>
        static Texture mapTexture;
        static Model mapModel;

        public Map3D(string vendor)
        {
            string textureFileName;
            uint perspCorrHint;

            // Vendor strings with this prefix get the first texture resource and GL_NICEST; all
            // others get the second one and GL_FASTEST.
            if (vendor.StartsWith("Imagination"))
            {
                textureFileName = "SpaceShip3D.Resources.map512.jpg";
                perspCorrHint = GL.GL_NICEST;
            }
            else
            {
                textureFileName = "SpaceShip3D.Resources.map256.jpg";
                perspCorrHint = GL.GL_FASTEST;
            }

            GL.Hint(GL.GL_PERSPECTIVE_CORRECTION_HINT, perspCorrHint);
            
            Stream rawTextureIn = Assembly.GetExecutingAssembly().GetManifestResourceStream(textureFileName);
            mapTexture = FastTextureLoader.LoadTextureRGB(rawTextureIn);
            rawTextureIn.Close();

            Stream rawModelIn = Assembly.GetExecutingAssembly().GetManifestResourceStream("SpaceShip3D.Resources.map.obj.r5lm");
            mapModel = Model.FromRaw(rawModelIn);
            rawModelIn.Close();
        }

        public void Draw()
        {
            GL.PushMatrix();
            // GL_REPLACE draws texel colors as they are, ignoring the current GL color left by
            // earlier drawing.
            GL.TexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_REPLACE);
            GL.BindTexture(GL.GL_TEXTURE_2D, mapTexture.TextureID);

            GL.EnableClientState(GL.GL_VERTEX_ARRAY);
            GL.EnableClientState(GL.GL_TEXTURE_COORD_ARRAY);
            GL.EnableClientState(GL.GL_NORMAL_ARRAY);

            mapModel.Draw();

            // Only the normal array is disabled afterwards; the vertex and texture-coordinate
            // arrays stay enabled for later drawing.
            GL.PopMatrix();
            GL.DisableClientState(GL.GL_NORMAL_ARRAY);
        }
    }
}
