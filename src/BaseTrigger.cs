/*
 * Lets a game object carry a TriggerType value as a component.
 */
using UnityEngine;

public class BaseTrigger : MonoBehaviour
{
    public TriggerType triggerType;
}

public enum TriggerType { }
