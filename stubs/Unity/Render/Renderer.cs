// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, TrailRenderer and ShadowCastingMode: settings held, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] _materials = new Material[0];
        private Material _instance;

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // As in Unity: the first read swaps the shared material for this renderer's own copy.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!shared)
                {
                    return null;
                }
                if (shared != _instance)
                {
                    _instance = new Material(shared) { name = shared.name + " (Instance)" };
                    sharedMaterial = _instance;
                }
                return _instance;
            }
            set => sharedMaterial = _instance = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
        [field: SerializeField] public Transform rootBone { get; set; }
        [field: SerializeField] public bool updateWhenOffscreen { get; set; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;
        private Mesh _instance;

        public Mesh sharedMesh
        {
            get => _mesh;
            set => _mesh = value;
        }

        // As in Unity: the first read gives this filter its own copy of the shared mesh (a new one if none).
        public Mesh mesh
        {
            get
            {
                if (!_mesh || _mesh != _instance)
                {
                    _instance = _mesh ? _mesh.Duplicate() : new Mesh();
                    _mesh = _instance;
                }
                return _instance;
            }
            set => _mesh = _instance = value;
        }
    }

    public class TrailRenderer : Renderer
    {
        [field: SerializeField] public Color startColor { get; set; } = Color.white;
        [field: SerializeField] public Color endColor { get; set; } = Color.white;
        [field: SerializeField] public float time { get; set; } = 5f;
        [field: SerializeField] public float widthMultiplier { get; set; } = 1f;
        [field: SerializeField] public bool emitting { get; set; } = true;
    }
}
