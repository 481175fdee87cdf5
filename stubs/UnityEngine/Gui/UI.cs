// Stand-in for Unity's UI components (Canvas, UnityEngine.UI) and TextMesh Pro's texts: serialized data only, no drawing or layout.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Graphic and its subclasses only hold serialized values in this stub; Unity's render on a
    /// Canvas and take part in layout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Button : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] float m_MinHeight = -1;
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField] string m_text = "";
        [UnityEngine.SerializeField] float m_fontSize = 36;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
