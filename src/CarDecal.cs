/*
 * One decal choice, named by its folder; index is left out of serialization.
 */
using System;

[Serializable]
public class CarDecal
{
    [NonSerialized]
    public int index;
    public string folder;
}
