/*
 * Shows one reward as an icon and a text, with the sprite chosen by reward type; the text is the
 * count, except for item and consumable rewards, which show the item name or its localized name.
 */
using UnityEngine;

[System.Serializable]
public class RewardLoot : MonoBehaviour 
{
    public UILabel rewardTxt;
    public UISprite rewardIcon;    


	virtual public void Set( M3Reward kReward )
	{
		// The count is written first and overwritten below for item and consumable rewards.
		rewardTxt.text = kReward.count.ToString();

        RewardType type = kReward.type;
        // A type not listed here leaves the sprite as it was.
        if( type == RewardType.WOOD )
        {
            rewardIcon.spriteName = "justDiamond_HudIconLG";
        }
        else if( type == RewardType.GOLD )
        {
            rewardIcon.spriteName = "coinBig";
        }
        else if( type == RewardType.KEYS )
        {
            rewardIcon.spriteName = "TBD";
        }
        else if( type == RewardType.STAMINA )
        {
            rewardIcon.spriteName = "staminaIcon";
        }
        else if( type == RewardType.MAXSTAMINA )
        {
            rewardIcon.spriteName = "staminaIcon";
        }
        else if( type == RewardType.STARTINGCAKE )
        {
            rewardIcon.spriteName = "justCake_hudIconSM";
        }
        else if( type == RewardType.FPATTACKS )
        {
            rewardIcon.spriteName = "TBD";
        }
        else if (type == RewardType.VOUCHER)
        {
            rewardIcon.spriteName = "voucher";
        }
        else if( type == RewardType.ITEM )
        {
            rewardIcon.spriteName = "TBD";
            rewardTxt.text = kReward.item;
        }
        else if( type == RewardType.CONSUMABLE )
        {
            rewardIcon.spriteName = "btn_TagUnlit";
            rewardTxt.text = Mgr<LocalizationMgr>.inst.StringLookup(kReward.item);
        }
	}
}
