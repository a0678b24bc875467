// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
namespace UnityEngine.SceneManagement;

// Empty: the game only opens this namespace.
public static class SceneManager
{
}
