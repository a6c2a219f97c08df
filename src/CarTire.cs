/*
 * One tire choice, named by its folder; index is left out of serialization.
 */
using System;

[Serializable]
public class CarTire
{
    [NonSerialized]
    public int index;
    public string folder;
}
