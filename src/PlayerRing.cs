using UnityEngine;

/// <summary>
/// The ring around the player. A transfer sends it to the new body, which takes control when the
/// ring arrives.
/// </summary>
public class PlayerRing : MonoBehaviour
{
    public static PlayerRing instance;

    public Unit transferTarget;
    [SerializeField] private float transferSpeed = 15f;

    private void Awake()
    {
        instance = this;
    }

    public void StartTransfer(Unit newBody)
    {
        transferTarget = newBody;
    }

    private void Update()
    {
        if (transferTarget != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, transferTarget.transform.position, transferSpeed * Time.deltaTime);
            if (transform.position == transferTarget.transform.position)
            {
                Unit newBody = transferTarget;
                transferTarget = null;
                newBody.FinishTransfer();
            }
        }
        else if (Main.player != null)
        {
            transform.position = Main.player.transform.position;
        }
    }
}
