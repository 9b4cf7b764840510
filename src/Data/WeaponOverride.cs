/*
 * Holds optional per-weapon overrides for physical and elemental damage and their per-level
 * growth, blocking, parry, backstab, movement penalty and stamina costs; every property is a
 * nullable float, so a value left unset stays null and can be told apart from an explicit zero.
 */

namespace VRPCore.Data;

public struct WeaponOverride
{
    public float? Slash { get; set; }
    public float? SlashPerLevel { get; set; }
    public float? Chop { get; set; }
    public float? ChopPerLevel { get; set; }
    public float? Pierce { get; set; }
    public float? PiercePerLevel { get; set; }
    public float? Blunt { get; set; }
    public float? BluntPerLevel { get; set; }
    public float? BlockArmor { get; set; }
    public float? BlockForce { get; set; }
    public float? ParryBonus { get; set; }
    public float? Backstab { get; set; }
    public float? MovementSpeedPenalty { get; set; }
    public float? PrimaryUseStamina { get; set; }
    public float? SecondaryUseStamina { get; set; }
    public float? Lightning { get; set; }
    public float? Frost { get; set; }
    public float? Poison { get; set; }
    public float? Fire { get; set; }
    public float? Spirit { get; set; }
}
