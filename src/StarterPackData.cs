/*
 * Plain serializable record of a starter pack's duration, coin and ticket amounts, car model and
 * price strings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

[Serializable]
public class StarterPackData
{
    public int duration;

    public int coins;

    public int tickets;

    public string carModel;

    public string price;

    public string oldPrice;
}
