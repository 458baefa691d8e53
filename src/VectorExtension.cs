using UnityEngine;

public static class VectorExtension
{
    /// <summary>
    /// Return new deep-copied Vector2 instance from this instance.
    /// </summary>
    public static Vector2 Clone(this Vector2 source)
    {
        // Vector2 is a struct, so plain assignment already copies it.
        return new Vector2(source.x, source.y);
    }

    /// <summary>
    /// Return new deep-copied Vector3 instance from this instance.
    /// </summary>
    public static Vector3 Clone(this Vector3 source)
    {
        // Same for Vector3, which also copies on assignment.
        return new Vector3(source.x, source.y, source.z);
    }
}
