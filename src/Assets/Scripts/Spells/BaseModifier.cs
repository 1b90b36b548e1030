using UnityEngine;

/// <summary>
/// Shared base for spell modifiers; each subclass sets its own ModType in its constructor.
/// </summary>
public abstract class BaseModifier
{
    public int charges = 3;
    public ModType type;

    public enum ModType
    {
        BOUNCE = 1, // Like a rubber ball, bounces off of walls and enemies before being destroyed.
        MULTISHOT = 2, // Shoots out multiple projectiles
        SCALE = 3, // Scales the size of the orb to a random size (near 0)
        DIST_DMG = 4, // Scales the damage over the amount of time the projectile flies (not permanent)
        IMPULSE = 5, // Gives an initial forces that gives it a boost at the start
    };

    abstract public bool OnActivate(GameObject go);
    abstract public bool OnCollision(Collision collision, GameObject spell, bool previous);
    /// <summary>
    /// Subclasses return a new default instance, so per-flight state such as bounce counts or start
    /// times is not carried over.
    /// </summary>
    abstract public BaseModifier Clone();
}
