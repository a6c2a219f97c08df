using System;

/// <summary>
/// A multiplayer game type as the synced settings list it.
/// </summary>
[Serializable]
public class MultiPlayerGameType
{
}
