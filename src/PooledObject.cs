using UnityEngine;

/// <summary>
/// An object an ObjectPool hands out. The pool's free copies are its inactive ones, so deactivating
/// the object gives it back to its pool.
/// </summary>
public class PooledObject : MonoBehaviour
{
    public virtual void OnGive()
    {
    }

    public void Recycle()
    {
        gameObject.SetActive(false);
    }
}
