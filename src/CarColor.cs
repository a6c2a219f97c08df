/*
 * One colour a car can be painted; index is left out of serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class CarColor
{
    [NonSerialized]
    public int index;
    public Color color;
}
