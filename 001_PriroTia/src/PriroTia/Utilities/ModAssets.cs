namespace PriroTia.Utilities
{
    /// <summary>
    /// Locates the optional image files in the "assets" folder beside the mod assembly.
    /// </summary>
    public static class ModAssets
    {
        private static string m_directory;

        public static string Directory
        {
            // The folder is resolved on first use and cached, so later calls never look it up
            // again.
            get => m_directory ??= ResolveDirectory();
        }

        private static string ResolveDirectory()
        {
            try
            {
                // Assembly.Location can be empty or throw. The fallback is a bare relative
                // "assets", which resolves against the process's working directory.
                string dll = System.IO.Path.GetDirectoryName(typeof(ModAssets).Assembly.Location);
                if (!string.IsNullOrEmpty(dll))
                    return System.IO.Path.Combine(dll, "assets");
            }
            catch (System.Exception ex)
            {
                PriroTiaMod.LogDebug("asset directory lookup failed: " + ex.Message);
            }

            return "assets";
        }

        /// <summary>
        /// Returns null for an empty name, a missing file or a failed read, and never throws.
        /// ".png" is appended, so callers pass the bare name.
        /// </summary>
        public static byte[] TryRead(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            try
            {
                string path = System.IO.Path.Combine(Directory, name + ".png");
                if (!System.IO.File.Exists(path))
                {
                    PriroTiaMod.LogDebug("asset not installed: " + path);
                    return null;
                }

                return System.IO.File.ReadAllBytes(path);
            }
            catch (System.Exception ex)
            {
                PriroTiaMod.LogDebug("asset read failed for '" + name + "': " + ex.Message);
                return null;
            }
        }
    }
}
