using System;
using UnityEngine;

/// <summary>
/// Serializable version of Texture2d
/// </summary>
public class SerializableTexture2D
{
    /// <summary>
    /// Texture itself.
    /// </summary>
    public Texture2D Texture { get; set; }
}
