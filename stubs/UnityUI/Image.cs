// Stand-in for Unity UI's Graphic and Image (UnityEngine.UI): colour and fill settings held, nothing drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple = 0,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Radial360 = 4,
        }

        [SerializeField] private float _fillAmount = 1f;

        [field: SerializeField] public Type type { get; set; } = Type.Simple;
        [field: SerializeField] public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        // Clamped to 0..1, as Unity does.
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }
}
