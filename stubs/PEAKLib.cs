// Stand-in for PEAKLib.Core (PEAK's modding library): a .peakbundle here is a text file, one material asset a line: "<name>.mat <shader> <property>=<value> ...".
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace PEAKLib.Core
{
    public class PeakBundle
    {
        readonly string[] lines;
        internal PeakBundle(string[] lines) => this.lines = lines;

        // A value of four numbers is a colour, of one a float, else the name of a texture (none when empty).
        public T LoadAsset<T>(string name) where T : UnityEngine.Object
        {
            var fields = lines.Select(l => l.Split(' ')).FirstOrDefault(f => f[0] == name);
            if (fields == null) return null;
            var material = new Material(Shader.Find(fields[1])) { name = Path.GetFileNameWithoutExtension(name) };
            foreach (var pair in fields.Skip(2).Select(p => p.Split('=')))
            {
                int id = Shader.PropertyToID(pair[0]);
                var n = pair[1].Split(',').Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : float.NaN).ToArray();
                if (n.Any(float.IsNaN)) material.SetTexture(id, pair[1] == "" ? null : new Texture { name = pair[1] });
                else if (n.Length == 4) material.SetColor(id, new Color(n[0], n[1], n[2], n[3]));
                else material.SetFloat(id, n[0]);
            }
            return material as T;
        }
    }

    public static class BundleLoader
    {
        static int pending;
        public static event Action<PeakBundle> OnBundleLoaded;

        // For the host: a load asked for has not finished yet.
        public static bool Loading => pending > 0;

        // Finds the file in the plugin's folder or below; the load finishes on a later frame.
        public static void LoadBundleWithName(this BaseUnityPlugin plugin, string fileName, Action<PeakBundle> onLoaded)
        {
            var folder = Path.GetDirectoryName(plugin.GetType().Assembly.Location);
            var path = Directory.GetFiles(folder, fileName, SearchOption.AllDirectories)[0];
            pending++;
            Engine.EachFrame(() =>
            {
                pending--;
                var bundle = new PeakBundle(File.ReadAllLines(path));
                onLoaded(bundle);
                OnBundleLoaded?.Invoke(bundle);
                return true;
            });
        }
    }
}
