/*
 * Event payload naming a hero and an amount, such as the stun count M3Hero sends; the one-argument
 * constructor sets the amount to 0.
 */
using System;
using Boo.Lang.Runtime;

[Serializable]
public class M3HeroEvent : EventData
{
    public HeroIndex    hero;
    public int          iAmount;
    public M3HeroEvent() {}
    public M3HeroEvent( HeroIndex kHeroIndex )
    {
        hero    = kHeroIndex;
        iAmount = 0;
    }
    public M3HeroEvent( HeroIndex kHeroIndex, int amount )
    {
        hero    = kHeroIndex;
        iAmount = amount;
    }
}
