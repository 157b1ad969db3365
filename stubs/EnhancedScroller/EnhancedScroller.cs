// Stand-in for EnhancedUI.EnhancedScroller: the scroller and cell view components (src uses no member).
namespace EnhancedUI.EnhancedScroller
{
    public class EnhancedScroller : UnityEngine.MonoBehaviour
    {
    }

    public class EnhancedScrollerCellView : UnityEngine.MonoBehaviour
    {
    }
}
