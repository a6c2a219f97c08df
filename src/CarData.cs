/*
 * Settings for one car model: the colours, decals and tires it offers, its upgraded performance
 * values, its engine sound settings and the player's last choices. isPurchased stores nothing
 * here; it reads and writes DataController under the model name.
 */
using System;

[Serializable]
public class CarData
{
    public string model;
    [NonSerialized]
    public int index;

    public CarColor[] availableColors;
    public CarDecal[] availableDecals;
    public CarTire[] availableTires;

    public bool hasExtraLife;
    public float upgradedMaxSpeed;
    public float upgradedBraking;
    public float upgradedHandling;
    public float upgradedAcceleration;

    public int engineSoundID;
    public float enginePitchModifier;

    public CarColor lastSelectedColor;
    public CarDecal lastSelectedDecal;
    public CarTire lastSelectedTire;

    public CarTire lowPolyTires;

    public bool isPurchased
    {
        get { return DataController.instance.isCarPurchased(model); }
        set { DataController.instance.setCarPurchased(model, value); }
    }
}
