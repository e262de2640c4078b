/*
 * Method bodies with the game's signatures: scene loading calls Application.LoadLevel directly,
 * item use is allowed for every member index, and a unit's sound comes from GameEngine.PlaySound
 * with the unit's NPC ID.
 */
using Heluo.Wulin;
using UnityEngine;

namespace XiakeEx.RplCls
{
    /// <summary>
    /// 快速加载场景：替换 Game.LoadScene，不经游戏的加载步骤
    /// </summary>
    public class clsGame
    {
        public static void LoadScene(string sName)
        {
            Application.LoadLevel(sName);
        }
    }

    /// <summary>
    /// 取消队伍限制：替换 CtrlBackpack.CheckMemberCanUse，队伍中人人可用物品
    /// </summary>
    public class clsCtrlBackpack
    {
        public bool CheckMemberCanUse(int iMemberIdx)
        {
            return true;
        }
    }

    /// <summary>
    /// 人声替换：替换 UnitTBAudio.PlaySound，为同一 NPC 播放本插件的声音
    /// </summary>
    public class clsUnitTBAudio
    {
        public void PlaySound(UnitTB unit, AudioClip clip)
        {
            GameEngine.PlaySound(unit.characterData.iNpcID);
        }
    }
}
