// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text and TextMeshProUGUI. Only stores what the game
// sets (text, alpha through Graphic.color, tintAllSprites); nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        // Serialized under its own field so a prefab's JSON can give the initial text.
        [SerializeField] protected string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value;
        }

        /// <summary>The alpha of Graphic.color.</summary>
        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public bool tintAllSprites;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
