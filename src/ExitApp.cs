/*
 * Plain serializable record of one exit-app entry: image, icon, name and url strings plus a cpi
 * number, filled from synced settings JSON.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using I2.Loc;

[Serializable]
public class ExitApp
{
    public string image;
    public string icon;
    public double cpi;
    public string name;
    public string url;
}
