// Stand-in for Unity's Material and Shader (UnityEngine): a shader name and the property values set on it, no drawing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        // Every name resolves: one shared Shader per name.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            // Unity's Shader.Find gives null for a name that matches no shader. This stub makes a
            // new one instead, and it also replaces a cached shader that has been destroyed.
            if (!_byName.TryGetValue(name, out Shader shader) || !shader)
            {
                shader = new Shader { name = name };
                _byName[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _textures = new Dictionary<string, Texture>(source._textures);
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture value) ? value : null;

        public void SetColor(string name, Color value) => _colors[name] = value;

        // Unset colours read as white, as a fresh Unity material's _Color does.
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color value) ? value : Color.white;

        /// <summary>
        /// Floats can only be written here: there is no GetFloat, which Unity's Material has.
        /// </summary>
        public void SetFloat(string name, float value) => _floats[name] = value;
    }
}
