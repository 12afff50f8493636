/*
 * Loads a Unity AssetBundle from a manifest resource embedded in the executing assembly, reading
 * the whole resource into memory first.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Peldevik.BuildPieces
{
    public static class EmbeddedAssetBundleLoader
    {
        public static AssetBundle LoadBundle(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            {
                // A missing resource is logged and returns null rather than throwing, so callers
                // must check the result.
                if (stream == null) { Debug.LogError("AssetBundle resource not found: " + resourcePath); return null; }
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return AssetBundle.LoadFromMemory(memoryStream.ToArray());
                }
            }
        }
    }
}
