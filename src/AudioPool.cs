/*
 * Groups audio sources under one name. play starts the source at index and then moves index on
 * round-robin, ignoring calls that come within minInterval seconds of the last play.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioPool
{
    public string name;
    public AudioType type;
    [NonSerialized]
    public AudioSource[] sources;
    public AudioClip[] clips;
    [NonSerialized]
    public int index;
    [NonSerialized]
    public int length;
    public float minInterval;
    private float lastPlay;

    /// <summary>
    /// length must be above zero and no larger than sources.Length, or the modulo or the array
    /// indexing fails.
    /// </summary>
    public void play() {
        if (Time.time - lastPlay > minInterval) {
            lastPlay = Time.time;
            
            sources[index].Play(); 
            index = (index + 1) % length;
        }
    }

    public void setVolume(float newVolume) {
        for (int i = 0, count = length; i < count; i++) {
            sources[i].volume = newVolume;
        }
    }
}
