// Stand-in for Unity's MonoBehaviour: Unity doesn't run here, and the plugin only derives from it.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }
}
