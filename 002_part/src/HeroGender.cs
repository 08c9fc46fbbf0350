/*
 * Serializable two-value enum whose values are implicit, so MALE is 0 and FEMALE is 1.
 */
using System;

[Serializable]
public enum HeroGender
{
    MALE,
    FEMALE,
}
