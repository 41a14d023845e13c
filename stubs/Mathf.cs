// Stands in for the Unity engine's UnityEngine.Mathf: only the Clamp the library calls.
namespace UnityEngine
{
    public static partial class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
