/*
 * Classifies unit types into damage categories and derives a rock-paper-scissors damage
 * multiplier, an emblem texture name and an emblem colour from that category. WhichTypeAmI maps a
 * character type to a category; CalculateStrength compares attacker and defender categories;
 * GetEmblem and GetColorOfEmblem both go through WhichTypeAmI, so changing that mapping changes
 * damage, emblem and colour together.
 */
using CharacterModule;
using CommandModule;
using UnityEngine;

public class DamageType: MonoBehaviour {

    /// <summary>
    /// Static and writable, so these colours can be changed at runtime for every caller of
    /// GetColorOfEmblem.
    /// </summary>
    public static Color ArmorPlatingColor = Color.gray;
    public static Color ExplosiveColor = Color.yellow;
    public static Color PiercingColor = Color.red;
    
    public static Color FireColor = Color.gray;
    public static Color ChemicalColor = Color.gray;

    public enum Type
    {
        None,
        ArmorPlating,
        Piercing,
        Explosive,
        Fire,
        Chemical,
    }

    /// <summary>
    /// Multipliers used by CalculateStrength: 1.2 for a favoured matchup and 0.8 for an unfavoured
    /// one; both are static and writable, so a change affects all damage computed afterwards.
    /// </summary>
    internal static float DAMAGE_INCREASE = 1.2f;
    internal static float DAMAGE_DECREASE = 0.8f;

    //This will need to be update for all the character types that are added, but is vital if you intend to implement the interaction
    //types with this script that is only needed in the calculatestrength function.
    public static Type WhichTypeAmI(CharacterManager.CharacterTypes source)
    {
        Type returnValue;
        switch (source)
        {
            case CharacterManager.CharacterTypes.M4_SHERMAN:
            case CharacterManager.CharacterTypes.JEEP_MG:
            case CharacterManager.CharacterTypes.JEEP_FLAMETHROWER:
                returnValue = Type.ArmorPlating;
                break;
            case CharacterManager.CharacterTypes.MORTAR:
            case CharacterManager.CharacterTypes.BAZOOKA:
                returnValue = Type.Explosive;
                break;
            case CharacterManager.CharacterTypes.LIGHT_INFANTRY:
            case CharacterManager.CharacterTypes.HEAVY_INFANTRY:
            case CharacterManager.CharacterTypes.PARATROOPER:
            case CharacterManager.CharacterTypes.RANGER:
            case CharacterManager.CharacterTypes.SNIPER:
            case CharacterManager.CharacterTypes.HEAVY_MG:
                returnValue = Type.Piercing;
                break;
            case CharacterManager.CharacterTypes.NONE:
            case CharacterManager.CharacterTypes.LAST_ITEM:
                returnValue = Type.None;
                break;
            // Any character type not listed above falls to None and so gets a neutral 1.0 damage
            // multiplier.
            default:
                returnValue = Type.None;
                break;
        }
        return returnValue;
    }

    public static float CalculateStrength(Type attacker, Type defender)
    {
        // Starts neutral, so same-category pairs such as Piercing against Piercing keep 1.0.
        float multiplier = 1.0f;

        if (attacker == Type.None || defender == Type.None)
        {
            return multiplier;
        }

        // The three physical categories form a cycle: ArmorPlating beats Explosive, Explosive
        // beats Piercing, Piercing beats ArmorPlating, and each loses the reverse matchup. For
        // example an Explosive attacker against a Piercing defender gets 1.2, while Piercing
        // attacking Explosive gets 0.8.
        switch (attacker)
        {

            //Armor Plating: 
            //beats explosives but fails against piercing
            //This will be most common for tanks.

            case Type.ArmorPlating:
                if (defender == Type.Explosive)
                {
                    multiplier = DAMAGE_INCREASE;
                }

                if (defender == Type.Piercing)
                {
                    multiplier = DAMAGE_DECREASE;
                }
                break;

            //Piercing:
            //Beats armor plating and fails against explosives,
            //This damage should be applied to most units to counter explosives
            case Type.Piercing:
                if (defender == Type.ArmorPlating)
                {
                    multiplier = DAMAGE_INCREASE;
                }

                if (defender == Type.Explosive)
                {
                    multiplier = DAMAGE_DECREASE;
                }
                break;

            //Explosive:
            //Will beat Piercing and fails against Armor Plating
            //This will be most effective against infantry, low armored targets, or counter piercing damage, this would be
            //implemented on artillery, also Grenadeers
            case Type.Explosive:
                if (defender == Type.Piercing)
                {
                    multiplier = DAMAGE_INCREASE;
                }

                if (defender == Type.ArmorPlating)
                {
                    multiplier = DAMAGE_DECREASE;
                }
                break;

            // Fire and Chemical only raise damage against each other, in both directions, and have
            // no decreasing case; against every other category they stay at 1.0.
            case Type.Fire:
                if (defender == Type.Chemical)
                {
                    multiplier = DAMAGE_INCREASE;
                }
                break;

            case Type.Chemical:
                if (defender == Type.Fire)
                {
                    multiplier = DAMAGE_INCREASE;
                }
                break;

        }
        return multiplier;
    }

    public static string GetEmblem(CharacterManager.CharacterTypes characterType)
    {
        string loadEmblemPath = "unitdamagetypes_";
        // Starts at armorplating, so a unit whose category is None still gets the armour plating
        // emblem name.
        string characterEmblem = "armorplating";
        Type damageType = WhichTypeAmI(characterType);
        {
            switch (damageType)
            {
                case Type.ArmorPlating:
                    characterEmblem = "armorplating";
                    break;

                case Type.Explosive:
                    characterEmblem = "explosive";
                    break;

                case Type.Piercing:
                    characterEmblem = "piercing";
                    break;

                case Type.Fire:
                    characterEmblem = "fire";
                    break;

                case Type.Chemical:
                    characterEmblem = "chemical";
                    break;
            }

        }
        // For example a SNIPER maps to Piercing and yields unitdamagetypes_piercing.
        return loadEmblemPath + characterEmblem;
    }

    public static Color GetColorOfEmblem(CharacterManager.CharacterTypes characterType)
    {
        Type damageType = WhichTypeAmI(characterType);
        {
            switch (damageType)
            {
                case Type.ArmorPlating:

                    return ArmorPlatingColor;
                    

                case Type.Explosive:

                    return ExplosiveColor;
                    

                case Type.Piercing:

                    return PiercingColor;
                    

                case Type.Fire:

                    return FireColor;
                    

                case Type.Chemical:

                    return ChemicalColor;
                    
            }

        }
        // Reached only for the None category, so such units get a black emblem even though their
        // emblem name falls back to armour plating.
        return Color.black;
    }

}
