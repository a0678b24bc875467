using UnityEngine;

/// <summary>
/// An object of a level that is loaded for play and unloaded again; the first load also sets it up.
/// </summary>
public class LevelLayerObject : PooledObject
{
    private bool loadedBefore;

    public bool LoadedForPlay { get; private set; }

    public virtual void LoadForPlay()
    {
        gameObject.SetActive(true);
        if (!loadedBefore)
        {
            loadedBefore = true;
            OnFirstTimeLoadForPlay();
        }
        LoadedForPlay = true;
        OnLoadForPlay();
    }

    public virtual void UnloadForPlay()
    {
        LoadedForPlay = false;
    }

    protected virtual void OnFirstTimeLoadForPlay()
    {
    }

    protected virtual void OnLoadForPlay()
    {
    }
}
