using System;
using UnityEngine;

// This class interprets mouse/keyboard movement with respect to the game's visual design
public class PlayerInput : InputSource
{
    
    
    /// <summary>
    /// Player axes are eased at 10 units/s, the same as the AI wrapper in AppleAI.
    /// </summary>
    public static InputSource instance = new EasedInputSource(new PlayerInput(), 10);

    public Vector3 GetControlAxes()
    {
        // While a transfer target is set, movement and both buttons are suppressed.
        if(PlayerRing.instance.transferTarget != null)
        {
            return Vector3.zero;
        }
        Vector3 currentOutput = Vector3.zero;

        if(Input.GetKey(KeyCode.W)) currentOutput += Vector3.forward;
        if(Input.GetKey(KeyCode.S)) currentOutput += Vector3.back;
        if(Input.GetKey(KeyCode.A)) currentOutput += Vector3.left;
        if(Input.GetKey(KeyCode.D)) currentOutput += Vector3.right;
        
        // We rotate it by the angle of the camera, just like we would rotate the camera at the edge of the screen,
        // to leave the controls in a visually clear space which corresponds nicely to the overhead and isometric cameras
        return Quaternion.Euler(0f, 45f, 0f) * currentOutput.normalized;
    }

    public Vector3 GetActionTarget()
    {
        return InputLibrary.MouseGroundPosition();
    }
    
    public bool GetPrimaryInput()
    {
        if(PlayerRing.instance.transferTarget != null)
        {
            return false;
        }
        return Input.GetMouseButton(0);
    }
    
    public bool GetSecondaryInput()
    {
        if(PlayerRing.instance.transferTarget != null)
        {
            return false;
        }
        return Input.GetMouseButton(1);
    }

    public void UpdateState()
    {

    }
}

// This class smooths the control axes of another input source, limiting how fast they can change
public class EasedInputSource : InputSource
{
    private InputSource baseInput;
    private float acceleration;
    private DateTime lastTime;
    private Vector3 lastAxes;

    public EasedInputSource(InputSource baseInput, float acceleration)
    {
        this.baseInput = baseInput;
        this.acceleration = acceleration;
        lastTime = DateTime.UtcNow;
        lastAxes = Vector3.zero;
    }

    Vector3 InputSource.GetControlAxes()
    {
        DateTime now = DateTime.UtcNow;
        float deltaTime = (float)(now - lastTime).TotalSeconds;
        lastTime = now;
        Vector3 difference = baseInput.GetControlAxes() - lastAxes;
        // Moves toward the target by at most acceleration*deltaTime, so at 10 a full 0-to-1 change
        // takes 0.1s.
        lastAxes += difference.normalized * Mathf.Min(difference.magnitude, acceleration * deltaTime);
        return lastAxes;
    }

    Vector3 InputSource.GetActionTarget()
    {
        return baseInput.GetActionTarget();
    }

    bool InputSource.GetPrimaryInput()
    {
        return baseInput.GetPrimaryInput();
    }

    bool InputSource.GetSecondaryInput()
    {
        return baseInput.GetSecondaryInput();
    }
}

// This class never gives any input
public class DummyInput : InputSource
{
    public Vector3 GetControlAxes()
    {
        return Vector3.zero;
    }

    public Vector3 GetActionTarget()
    {
        return Vector3.zero;
    }

    public bool GetPrimaryInput()
    {
        return false;
    }

    public bool GetSecondaryInput()
    {
        return false;
    }
}
