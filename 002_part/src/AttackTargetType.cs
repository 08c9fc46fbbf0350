/*
 * Serializable enum of the groups an attack can aim at, with explicit values.
 */
using System;

[Serializable]
public enum AttackTargetType
{
    ALL = 0,
    ROWONE = 1,
    FRONT = 2,
    PRIEST = 3,
    FRONT_PRIEST = 4,
    SELF = 5,
    NPC = 6,
    ATTACKER = 7,
}
