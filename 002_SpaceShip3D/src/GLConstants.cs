namespace SpaceShip3D
{
    /// <summary>
    /// Numeric OpenGL enum values passed to the GL wrapper, which takes them as raw uints.
    /// </summary>
    internal static class GLConstants
    {
        public const uint BLEND = 3042;
        public const uint FLAT = 7424;
        public const uint SRC_ALPHA = 770;
        public const uint ONE = 1;
        public const uint TEXTURE_2D = 3553;
        public const uint TEXTURE_ENV = 8960;
        public const uint TEXTURE_ENV_MODE = 8704;
        public const uint MODULATE = 8448;
        public const uint FLOAT = 5126;
        public const uint TRIANGLE_STRIP = 5;
    }
}
