// Stand-in for the Unity engine's lighting (Light, RenderSettings): the colours are kept and read back;
// nothing is lit.
namespace UnityEngine
{
    public partial class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public static partial class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
