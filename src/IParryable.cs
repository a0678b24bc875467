using UnityEngine;

public interface IParryable
{
    Vector3 GetParryDirection();
    void GetParried();
}
