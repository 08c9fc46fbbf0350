/*
 * Hero identifiers: 0 to 3 lie below HERO_COUNT, and the other values lie outside that range.
 */
using System;

[Serializable]
public enum HeroIndex
{
    HERO_WARRIOR = 0,
    HERO_RANGER = 1,
    HERO_WORKER = 2,
    HERO_PRIEST = 3,
    HERO_COUNT = 4,
    HERO_PRINCESS = 5,
    HERO_ALL = 7777,
    HERO_NONE = 9999,
}
