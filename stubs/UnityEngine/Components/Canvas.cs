// Stand-in for UnityEngine (UI root): Canvas, shown while enabled.
namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
