// Stand-in for the game's turn-based battle classes (global namespace), which can't be had here:
// GameControlTB holds the battle state that the host sets when it enters a battle.
using System;
using System.Collections.Generic;
using Heluo.Wulin;
using UnityEngine;

public class UnitTB
{
    public int iUnitID, factionID, fullHP, HP, iNeigongLv;
    public CharacterData characterData;
    public NeigongNewDataNode unitNeigong;

    public bool IsControllable()
    {
        return GameControlTB.IsPlayerFaction(factionID) && GameControlTB.IsPlayerTurn() && GameControlTB.playerFactionExisted;
    }

    /// <summary>
    /// Full HP from the character's base and the neigong in use at its level.
    /// </summary>
    public void InitNeigong()
    {
        fullHP = characterData.m_BaseProperty.Get(CharacterData.PropertyType.HP) + unitNeigong.m_iAddHP * iNeigongLv;
    }

    public int Calculate4Measurements()
    {
        return HP * 4 / Math.Max(fullHP, 1);
    }

    public void Confuse()
    {
        factionID = GameControlTB.IsPlayerFaction(factionID) ? 1 : 0;
    }
}

public class UnitControl
{
    public static List<UnitTB> m_UnitList = new List<UnitTB>();
    public static UnitTB selectedUnit;

    public static List<UnitTB> GetAllUnit()
    {
        return m_UnitList;
    }
}

public class GameControlTB
{
    /// <summary>
    /// False while the AI plays the player's faction.
    /// </summary>
    public static bool playerFactionExisted = true;
    public static bool battleEnded;
    public static int m_iBattleResult = -1;
    public static bool m_bUnitPlacement;
    public static int turnFactionID;
    public static List<int> playerFactionID = new List<int> { 0 };

    public static bool IsUnitPlacementState()
    {
        return m_bUnitPlacement;
    }

    public static bool IsPlayerFaction(int iFactionID)
    {
        return playerFactionID.Contains(iFactionID);
    }

    public static void UnitPlacementCompleted()
    {
        m_bUnitPlacement = false;
    }

    public static bool IsPlayerTurn()
    {
        return IsPlayerFaction(turnFactionID);
    }

    /// <summary>
    /// The turn passes to the next faction of the two.
    /// </summary>
    public static void OnEndTurn()
    {
        turnFactionID = (turnFactionID + 1) % 2;
    }

    public static void BattleEnded(int iWin)
    {
        battleEnded = true;
        m_iBattleResult = iWin;
    }
}

public class UIUnitInfo
{
    public bool isOn;
    UnitTB currentUnit;

    public void Show(UnitTB unit)
    {
        currentUnit = unit;
        isOn = true;
        Console.WriteLine("[UnitInfo] {0} {1}", unit.characterData._NpcDataNode.m_strNpcName, unit.unitNeigong.m_strNeigongName);
    }
}

public class UINGUI
{
    public static UINGUI instance;
    public static string m_strMsg = "";
    public UIUnitInfo uiUnitInfo = new UIUnitInfo();

    public static void DisplayMessage(string sMsg)
    {
        m_strMsg = sMsg;
        Console.WriteLine("[Battle] " + sMsg);
    }
}

public class BattleExploits
{
    public int iNpcID;
    public float fValue;
}

public class BattleControl
{
    public static BattleControl instance;
    public List<BattleExploits> m_teamExploitsList = new List<BattleExploits>();
}

public class UnitTBAudio : MonoBehaviour
{
    /// <summary>
    /// Plays the unit's voice clip.
    /// </summary>
    public void PlaySound(UnitTB unit, AudioClip clip)
    {
        AudioSource source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
    }
}
