/*
 * Asset holding a spell's damage and type, created from the editor menu Scriptable > Spell Info.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpellInfo", menuName = "Scriptable/Spell Info", order = 1)]
public class SpellInfo : ScriptableObject
{
    public int damage;

    public enum SpellType
    {
        /// <summary>
        /// Each value is a distinct power of two, so types can be combined and tested as bit flags.
        /// </summary>
        FIRE = 0x1,
        ICE = 0x2,
        LIGHTNING = 0x4,
        FIRE_BALL = 0x8,
        FROSTBITE = 0x10,
        OVERLOAD = 0x20,
        SPARK_FLASH = 0x40,
        PLASMA_BALL = 0x80,
        EXPLOSIVE_BALL = 0x100,
        BIG_OVERLOAD = 0x200,
    };

    public SpellType type;

}
