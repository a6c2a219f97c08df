/// <summary>
/// Takes a snapshot of a CarData's customisation options, upgrade values, engine sound settings and
/// last selections.
/// </summary>
public class CachedCarData
{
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

    /// <summary>
    /// The three option arrays are assigned, not cloned, so element changes made through either
    /// object show in both.
    /// </summary>
    public CachedCarData(CarData orgData)
    {
        availableColors = orgData.availableColors;
        availableDecals = orgData.availableDecals;
        availableTires = orgData.availableTires;
        hasExtraLife = orgData.hasExtraLife;
        upgradedMaxSpeed = orgData.upgradedMaxSpeed;
        upgradedBraking = orgData.upgradedBraking;
        upgradedHandling = orgData.upgradedHandling;
        upgradedAcceleration = orgData.upgradedAcceleration;
        enginePitchModifier = orgData.enginePitchModifier;
        engineSoundID = orgData.engineSoundID;
        lastSelectedColor = orgData.lastSelectedColor;
        lastSelectedDecal = orgData.lastSelectedDecal;
        lastSelectedTire = orgData.lastSelectedTire;
        lowPolyTires = orgData.lowPolyTires;
    }
}
