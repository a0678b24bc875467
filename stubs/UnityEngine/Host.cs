// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System.Collections.Generic;

namespace UnityEngine;

// Not a Unity member: only the host program's way to drive the stand-in (frames, scene, prefabs, input).
public static class Host
{
    // Advances time and input, then calls Start on behaviours not started yet and Update on the
    // started ones, over the scene's objects in creation order.
    public static void RunFrame(float frameTime)
    {
        Time.deltaTime = frameTime * Time.timeScale;
        Time.time += Time.deltaTime;
        Input.AdvanceFrame();

        GameObject[] snapshot = Scene.objects.ToArray();
        foreach (GameObject gameObject in snapshot)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is Behaviour behaviour && !behaviour.started && IsLive(gameObject, behaviour))
                {
                    behaviour.started = true;
                    Scene.Call(behaviour, "Start");
                }
            }
        }
        foreach (GameObject gameObject in snapshot)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is Behaviour behaviour && behaviour.started && IsLive(gameObject, behaviour))
                {
                    Scene.Call(behaviour, "Update");
                }
            }
        }
    }

    private static bool IsLive(GameObject gameObject, Behaviour behaviour)
    {
        return gameObject.inScene && behaviour.gameObject == gameObject && gameObject.activeInHierarchy && behaviour.enabled;
    }

    // Empties the scene and the registered prefabs, and resets Time and Input.
    public static void ClearScene()
    {
        Scene.Clear();
        Time.time = 0f;
        Time.deltaTime = 0f;
        Time.timeScale = 1f;
        Input.Reset();
    }

    // Takes the prefab and its children out of the scene and makes it loadable with Resources.Load.
    public static void RegisterPrefab(string name, GameObject prefab)
    {
        List<GameObject> pending = new List<GameObject> { prefab };
        while (pending.Count > 0)
        {
            GameObject gameObject = pending[pending.Count - 1];
            pending.RemoveAt(pending.Count - 1);
            gameObject.inScene = false;
            Scene.objects.Remove(gameObject);
            foreach (Transform child in gameObject.transform.children)
            {
                pending.Add(child.gameObject);
            }
        }
        Scene.prefabs[name] = prefab;
    }

    public static void SetKey(KeyCode key, bool held)
    {
        if (held)
        {
            Input.held.Add(key);
        }
        else
        {
            Input.held.Remove(key);
        }
    }

    public static void SetMouseButton(int button, bool held)
    {
        if (held)
        {
            Input.buttons.Add(button);
        }
        else
        {
            Input.buttons.Remove(button);
        }
    }

    public static void SetMousePosition(Vector3 screenPosition)
    {
        Input.mousePosition = screenPosition;
    }
}
