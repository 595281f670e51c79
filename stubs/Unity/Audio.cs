// Stand-in for Unity's AudioSource (UnityEngine): a component that marks a sound effect; nothing is heard.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
    }
}
