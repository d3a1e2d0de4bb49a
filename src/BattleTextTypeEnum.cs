/*
 * Names the kinds of battle messages and, through the alias BattleDamageTypeEnum, damage types:
 * weapons 0–5, other causes 10–14, Enter/Leave 20–21.
 */
global using BattleDamageTypeEnum = BattleTextTypeEnum;

public enum BattleTextTypeEnum
{
    HandGrenade,
    Melee,
    Rifle,
    Shotgun,
    Ranged,
    Launcher,
    Suicide = 10,
    HeadShot = 11,
    Blast = 12,
    NoArmor = 13,
    Other = 14,

    Enter = 20,
    Leave = 21
}
