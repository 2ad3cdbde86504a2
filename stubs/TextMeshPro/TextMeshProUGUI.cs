// Stand-in for TextMeshPro's TextMeshProUGUI, TextAlignmentOptions and FontStyles (TMPro): the text and its style held, nothing drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
    }

    public class TextMeshProUGUI : Graphic
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public float fontSize { get; set; } = 36f;
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        [field: SerializeField] public FontStyles fontStyle { get; set; } = FontStyles.Normal;
    }
}
