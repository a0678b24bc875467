// Stand-in for Unity's engine (UnityEngine): a plain replacement written for this project; it draws nothing.
using System.Collections.Generic;

namespace UnityEngine;

public class Texture : Object
{
    protected Texture()
    {
    }
}

public class Texture2D : Texture
{
    /// <summary>
    /// The size is ignored in this stub. Unity creates the texture at the given width and height.
    /// </summary>
    public Texture2D(int width, int height)
    {
    }
}

public class Sprite : Object
{
    private Sprite()
    {
    }

    public Texture2D texture { get; private set; }

    /// <summary>
    /// Only the texture is kept in this stub. The rect and pivot are ignored, while Unity builds
    /// the sprite from that region of the texture, placed about that pivot.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
    {
        return new Sprite { texture = texture };
    }
}

public class Material : Object
{
}

public class MaterialPropertyBlock
{
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
    private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

    public void SetFloat(string name, float value)
    {
        floats[name] = value;
    }

    public void SetTexture(string name, Texture value)
    {
        textures[name] = value;
    }

    public void SetColor(string name, Color value)
    {
        colors[name] = value;
    }

    public float GetFloat(string name)
    {
        return floats.TryGetValue(name, out float value) ? value : 0f;
    }

    public Color GetColor(string name)
    {
        return colors.TryGetValue(name, out Color value) ? value : default(Color);
    }

    public void Clear()
    {
        floats.Clear();
        textures.Clear();
        colors.Clear();
    }

    internal void CopyFrom(MaterialPropertyBlock source)
    {
        Clear();
        foreach (KeyValuePair<string, float> pair in source.floats)
        {
            floats[pair.Key] = pair.Value;
        }
        foreach (KeyValuePair<string, Texture> pair in source.textures)
        {
            textures[pair.Key] = pair.Value;
        }
        foreach (KeyValuePair<string, Color> pair in source.colors)
        {
            colors[pair.Key] = pair.Value;
        }
    }
}

public class Renderer : Component
{
    private readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();

    public Material material { get; set; }

    // Clears dest, then copies in the values stored on this renderer.
    public void GetPropertyBlock(MaterialPropertyBlock dest)
    {
        dest.CopyFrom(properties);
    }

    // Stores a copy; null clears.
    public void SetPropertyBlock(MaterialPropertyBlock properties)
    {
        if (properties == null)
        {
            this.properties.Clear();
        }
        else
        {
            this.properties.CopyFrom(properties);
        }
    }

    internal override void CopyEngineState(Component source)
    {
        Renderer other = (Renderer)source;
        material = other.material;
        properties.CopyFrom(other.properties);
    }
}

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
    public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    public Vector2 size { get; set; } = new Vector2(1f, 1f);

    internal override void CopyEngineState(Component source)
    {
        base.CopyEngineState(source);
        SpriteRenderer other = (SpriteRenderer)source;
        sprite = other.sprite;
        color = other.color;
        size = other.size;
    }
}

public class MeshRenderer : Renderer
{
}

// Always looks straight down (-y) from its position: screen x follows world +x, screen y world +z,
// and the screen's centre is right below the camera.
public class Camera : Behaviour
{
    public float orthographicSize = 10f;
    public int pixelWidth = 800;
    public int pixelHeight = 800;

    // The first enabled camera on an active scene object; null when none.
    public static Camera main
    {
        get
        {
            // Unity returns the first enabled camera tagged MainCamera. This stub checks no tag.
            foreach (Camera camera in Scene.cameras)
            {
                if (camera.enabled && camera.gameObject.inScene && camera.gameObject.activeInHierarchy)
                {
                    return camera;
                }
            }
            return null;
        }
    }

    private float PixelsPerUnit => pixelHeight / (2f * orthographicSize);

    public Ray ScreenPointToRay(Vector3 pos)
    {
        Vector3 eye = transform.position;
        float x = eye.x + (pos.x - pixelWidth / 2f) / PixelsPerUnit;
        float z = eye.z + (pos.y - pixelHeight / 2f) / PixelsPerUnit;
        return new Ray(new Vector3(x, eye.y, z), Vector3.down);
    }

    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        Vector3 eye = transform.position;
        return new Vector3(
            pixelWidth / 2f + (position.x - eye.x) * PixelsPerUnit,
            pixelHeight / 2f + (position.z - eye.z) * PixelsPerUnit,
            eye.y - position.y);
    }

    internal override void CopyEngineState(Component source)
    {
        base.CopyEngineState(source);
        Camera other = (Camera)source;
        orthographicSize = other.orthographicSize;
        pixelWidth = other.pixelWidth;
        pixelHeight = other.pixelHeight;
    }
}
