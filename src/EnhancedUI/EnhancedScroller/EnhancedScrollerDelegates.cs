/*
 * Callback signatures raised by a scroller: a cell view changing visibility or about to be
 * recycled, scroll movement with its position, scrolling or tweening starting and stopping, and
 * snapping to a cell index and a data index.
 */
namespace EnhancedUI.EnhancedScroller
{
    public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);

    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);

    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, UnityEngine.Vector2 val, float scrollPosition);

    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);

    public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex);

    public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening);
}
