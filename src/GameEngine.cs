/*
 * Static helpers that drive the running game through its own singletons and UI objects, reading
 * private fields and calling private methods through the CommFunc helpers. InitNewEvents has to
 * run once the character UI exists. It hooks SkillOnHover onto the skill lists, so hovering
 * records s_LastSkillNode, which DelSkillEvent, MovNext and MovSkill later act on. It also creates
 * the NPC data manager that SwapBody and TestCmd use. Battle commands act only while
 * GameGlobal.m_bBattle is set, while travel, camera, teleport, talk and ranking commands first
 * check GameParam.CheckPlayerFree. GetBigMapEvent fills the cached quest list that the numbered
 * big-map event lookups index into, so it must be called before them.
 */
namespace XiakeEx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Heluo.Wulin;
    using Heluo.Wulin.UI;
    using UnityEngine;

    /// <summary>
    /// 複雜功能部分
    /// </summary>
    public static class GameEngine
    {
        /// <summary>
        /// 是否初始化事件
        /// </summary>
        private static bool s_bHasIniEvent = false;

        /// <summary>
        /// 一開始追加兩個事件綁定
        /// </summary>
        public static bool InitNewEvents()
        {
            // Once the flag is true, later calls return false at once, so the hover handlers are
            // not subscribed a second time.
            if (s_bHasIniEvent) { return false; }

            // 通常武學
            s_bHasIniEvent = AddOnSkillEvent("m_MartialList");
            // 內功
            s_bHasIniEvent = AddOnSkillEvent("m_NeigongList");
            // 奇遇
            s_bHasIniEvent = AddOnSkillEvent("m_TalentlList");

            // Any exception from creating or loading the manager is swallowed, and the method
            // still returns true.
            try
            {
                // The manager is always created, but its saved data is only loaded when
                // SaveNpcData is on in the config.
                s_NpcDataNodeMngr = new clsNpcDataNodeMngr();
                if (CfgMain.SaveNpcData) 
                    s_NpcDataNodeMngr.Load();
            }
            catch (Exception) { }
            // True only means this call ran the setup, not that every skill list was found.
            return true;            

        }

        private static void AddTeammate()
        { 
        }

        /// <summary>
        /// All config switches read in this class come from the main window's shared CfgParam
        /// instance.
        /// </summary>
        private static CfgParam CfgMain
        {
            get { return MainWnd.s_CfgParam; }
        }

        /// <summary>
        /// NPC 是否可進入。
        /// </summary>
        /// <param name="nNpcID"></param>
        /// <returns></returns>
        public static bool IsNpcNodeOpen(int nNpcID)
        {
            // Unknown NPC IDs are closed, and an NPC counts as open only while it is not already a
            // team member.
            if (NPC.m_instance.GetCharacterData(nNpcID) == null) return false;
            return !TeamStatus.m_Instance.CheckTeamMember(nNpcID);
        }

        /// <summary>
        /// Map 是否可進入。
        /// </summary>
        /// <param name="nMapID"></param>
        /// <returns></returns>
        public static bool IsMapNodeOpen(int nMapID)
        {
            // The map must exist in Game.MapID, or the map counts as closed.
            string sMap = ToMapNodeID(nMapID);
            MapIDNode nodeMapID = Game.MapID.GetMapIDNode(sMap);
            if (nodeMapID == null) return false;

            // A map with no open conditions is open by default. When close conditions are present
            // and met, they override the result, so closing always wins over opening.
            bool bIsOpen = true;

            if (nodeMapID.m_OpenCdn.Count != 0)
            {
                bIsOpen = ConditionManager.CheckCondition(nodeMapID.m_OpenCdn, true);
            }
            bool bIsClosed = false;

            // 是否要刪除 Wg_UI_Map 下顯示
            if (nodeMapID.m_CloseCdn.Count != 0)
            {
                bIsClosed = ConditionManager.CheckCondition(nodeMapID.m_CloseCdn, true);
            }

            if (bIsClosed) { bIsOpen = false; }

            return bIsOpen;

        }

        /// <summary>
        /// 轉成 MapID 格式
        /// </summary>
        /// <param name="nMapID"></param>
        /// <returns></returns>
        private static string ToMapNodeID(int nMapID)
        {
            // Pads the number to six digits after 'M' and inserts '_' at index 5. For example, 123
            // gives "M000123" and then "M0001_23".
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("M{0:000000}", nMapID);
            sb.Insert(5, '_');
            return sb.ToString();
        }

        /// <summary>
        /// 跳轉到指定地區
        /// </summary>
        /// <param name="nMapID"></param>
        /// <returns></returns>
        public static bool GotoMap(int nMapID)
        {
            // Nothing happens while the player is busy, as judged by CheckPlayerFree(true).
            if (!GameParam.CheckPlayerFree(true)) { return false; }

            // 大地圖狀態卡關 （不過好像不關也沒關係）
            if (GameGlobal.m_bBigMapMode && nMapID == 1) { return false; }

            // The same formatted ID is both the MapIDNode key and the scene name that is compared
            // and loaded.
            string sMap = ToMapNodeID(nMapID);
            MapIDNode nodeMapID = Game.MapID.GetMapIDNode(sMap);
            if (nodeMapID == null) { return false; }

            // The map name is shown before the same-scene check, so asking for the current scene
            // still shows its name but returns false.
            ShowMsg(nodeMapID.m_strMapName);

            if (Application.loadedLevelName == sMap) { return false; }

            // The spawn position, facing and outdoor flag are written to the globals before the
            // load is requested.
            GameGlobal.m_bHouseInside = false;
            GameGlobal.m_TransferPos = nodeMapID.Pos;
            // 0, -90, 90, 180, -180
            GameGlobal.m_fDir = nodeMapID.AngleY;            

            Game.LoadScene(sMap);

            return true;
        }

        /// <summary>
        /// 進入戰鬥
        /// </summary>
        /// <returns></returns>
        public static bool StartBattle()
        {
            // Outside battle this does nothing and returns false.
            if (!GameGlobal.m_bBattle) { return false; }

            // During unit placement it confirms placement once, but only if at least one unit
            // belongs to the player faction. Otherwise it returns false.
            if (GameControlTB.IsUnitPlacementState())
            {
                // 有幾個就會點幾下
                foreach (UnitTB unit in UnitControl.GetAllUnit())
                {
                    if (GameControlTB.IsPlayerFaction(unit.factionID))
                    {
                        GameControlTB.UnitPlacementCompleted();
                        return true;
                    }
                }
                return false;
            }
            // Outside placement, the turn is ended only on the player's turn, yet the method still
            // returns true on an enemy turn.
            if (GameControlTB.IsPlayerTurn())
                GameControlTB.OnEndTurn();

            return true;

        }

        // 自動戰鬥
        public static bool AutoCombat()
        {
            // 戰鬥中進行
            if (!GameGlobal.m_bBattle || GameControlTB.IsUnitPlacementState()) { return false; }

            // Auto-combat is toggled by flipping GameControlTB.playerFactionExisted, so false
            // means the AI plays the player side.
            GameControlTB.playerFactionExisted = !GameControlTB.playerFactionExisted;
            bool bHasTag = GameControlTB.playerFactionExisted;
            // When auto-combat switches on, the current turn is ended so the change takes effect
            // right away.
            if (!bHasTag) GameControlTB.OnEndTurn();
            // The flag is inverted for display: true shows "OFF" in blue (0xFF), false shows "ON"
            // in red (0xFF0000).
            ShowMsg("Auto-Combat " + ForamtColor(bHasTag ? "OFF" : "ON", bHasTag ? 0xFF : 0xFF0000));

            // The return value is the new flag, so true means auto-combat is now off.
            return bHasTag;
        }

        /// <summary>
        /// 角色介面
        /// </summary>
        /// <returns></returns>
        private static UICharacter GetUICharacter()
        {
            // Fetches the character window from the game's UI registry, and the character and
            // skill helpers below all go through it.
            return Game.UI.Get<UICharacter>();
        }

        /// <summary>
        /// 取目前選查的 role
        /// </summary>
        /// <param name="ctrlChar"></param>
        /// <returns></returns>
        private static CharacterData GetCurCharacter(ref CtrlCharacter ctrlChar)
        {
            // The controller is passed back through ctrlChar so that callers can refresh the view
            // after changing the data.
            UICharacter uiChar = GetUICharacter();
            ctrlChar = uiChar.m_CtrlCharacter;
            if (ctrlChar == null) { return null; }

            // The character being viewed is read from the controller's private m_CurCaraData
            // field. A null result makes every caller stop.
            CharacterData charData = (CharacterData)CommFunc.GetPriField(ctrlChar, "m_CurCaraData");
            return charData;
        }

        /// <summary>
        /// 游標移動到 wgSkill
        /// </summary>
        private static void SkillOnHover(GameObject go, bool isOver)
        {
            // Leaving a skill entry clears the remembered node, so delete and reorder commands
            // only act on the entry currently under the cursor or key selection.
            if (!isOver) { s_LastSkillNode = null; return; }
            // The PracticeDataNode sits on the parent of the hovered name control.
            PracticeDataNode node = go.transform.parent.GetComponent<PracticeDataNode>();
            s_LastSkillNode = node;

            // The label is only overwritten for ability skills when AppendSkillAera is on. The
            // null-conditional means talent entries, which have no SkillData, are skipped.
            if (CfgMain.AppendSkillAera && node.SkillData?.m_SkillType == NpcSkill.SkillType.Ability)
            {
                // 補追加招式 (NpcRoutine)x 的 m_Skillx 治療
                NpcRoutine rt = (NpcRoutine)node.SkillData;
                // The routine data of the ability supplies the cooldown, range, AOE and targeting
                // values that FormatSkillText turns into text.
                RoutineNewDataNode unitAbility = rt.m_Routine;
                string sUnitSkill = FormatSkillText(unitAbility);

                UICharacter uiChar = GetUICharacter();
                // The info form and its cooldown label are private fields, reached by reflection
                // through the character window.
                WgSkillInfoForm wgSf = (WgSkillInfoForm)CommFunc.GetPriField(uiChar, "m_SkillInfoForm");
                Control lblCD = (Control)CommFunc.GetPriField(wgSf, "m_LblCD");
                // Replaces the cooldown label text with the cooldown followed by the bracketed
                // area description.
                lblCD.Text = sUnitSkill;
            }
        }

        /// <summary>
        /// 格式化描述
        /// </summary>
        /// <param name="unitAbility"></param>
        /// <returns></returns>
        private static string FormatSkillText(RoutineNewDataNode unitAbility)
        {
            // strBuff stays empty and is only passed as an extra format argument to the string
            // table templates.
            string strBuff = "";

            StringBuilder sb = new StringBuilder();
            // The text starts with the cooldown number, for example "3 [", and the area text and
            // ']' are added after it.
            sb.Append(unitAbility.m_iCD);
            sb.Append(" [");

            // Target area 0 picks one of three templates by whether a target must be chosen and
            // whether AOE is zero. Areas 1 to 3 each have their own template using range. Any
            // other value leaves empty brackets, for example "3 []".
            if (unitAbility.m_iTargetArea == 0)
            {

                if (unitAbility.m_bNeedToSelectTarget)
                {
                    if (unitAbility.m_iAOE == 0)
                    {
                        sb.AppendFormat(Game.StringTable.GetString(263035), unitAbility.m_iRange, strBuff);
                    }
                    else
                    {
                        sb.AppendFormat(Game.StringTable.GetString(263036), unitAbility.m_iRange, unitAbility.m_iAOE, strBuff);
                    }
                }
                else
                {
                    sb.AppendFormat(Game.StringTable.GetString(263037), unitAbility.m_iAOE, strBuff);
                }
            }
            else if (unitAbility.m_iTargetArea == 1)
            {
                sb.AppendFormat(Game.StringTable.GetString(263038), unitAbility.m_iRange, strBuff);
            }
            else if (unitAbility.m_iTargetArea == 2)
            {
                sb.AppendFormat(Game.StringTable.GetString(263039), unitAbility.m_iRange, strBuff);
            }
            else if (unitAbility.m_iTargetArea == 3)
            {
                sb.AppendFormat(Game.StringTable.GetString(263040), unitAbility.m_iRange, strBuff);
            }

            // After the brackets close, line breaks are turned into spaces and every "的" is
            // removed so the text fits on one label.
            sb.Append(']');


            sb.Replace("<br>", " ");
            sb.Replace(" 的 ", "");
            sb.Replace("的", "");

            return sb.ToString();


        }

        /// <summary>
        /// 刪除目前選取武學的「招式」
        /// </summary>
        /// <returns></returns>
        public static bool DelSkillEvent()
        {
            // Works only on the entry last hovered through SkillOnHover.
            if (s_LastSkillNode == null) return false;

            CtrlCharacter ctrlChar = null;
            CharacterData charData = GetCurCharacter(ref ctrlChar);
            if (charData == null) { return false; }

            PracticeDataNode node = s_LastSkillNode;
            // An entry without SkillData is a talent, and it is removed by the value GetTalent
            // returns for its talent ID.
            if (node.SkillData == null) // 奇遇
            {
                int nTalentID = node.TalentID;
                int nTalentIdx = charData.GetTalent(nTalentID);
                charData.TalentList.Remove(nTalentIdx);

                // When the character is not the team leader, the removed talent is given to the
                // leader, so it moves to the leader instead of being lost. If the leader already
                // has it, what happens depends on AddTalent.
                if (charData != GetTeamFirst()) GetTeamFirst().AddTalent(nTalentID); // 恢復*主角*奇遇

            }
            else if (node.SkillData.m_SkillType == NpcSkill.SkillType.Ability) // 武學
            {

                // The hovered node's routine is matched by ID against the character's own
                // RoutineList entry, and that entry is the one removed.
                NpcRoutine nr = (NpcRoutine)node.SkillData;
                int nRoutineID = nr.m_Routine.m_iRoutineID;
                NpcRoutine nr2 = charData.GetRoutineData(nRoutineID);

                // The same ID lookup is used for neigong below. Skill types other than ability and
                // neigong remove nothing, but the refresh steps still run.
                charData.RoutineList.Remove(nr2);
            }
            else if (node.SkillData.m_SkillType == NpcSkill.SkillType.Neigong) // 內功
            {
                NpcNeigong n = (NpcNeigong)node.SkillData;
                int nNeigongID = n.m_Neigong.m_iNeigongID;
                NpcNeigong nn2 = charData.GetNeigongData(nNeigongID);

                charData.NeigongList.Remove(nn2);

            }

            // Totals are recomputed before the controller and both forms are refreshed, so the
            // window shows the stats without the removed entry.
            charData.setTotalProperty();
            ctrlChar.UpdateCaracterData();
            GetUICharacter().ResetTwoForm();

            return true;
        }

        /// <summary>
        /// 加作右鍵事件
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public static bool AddOnSkillEvent(string sName)
        {
            // Returns false while the character window does not exist yet, which leaves
            // InitNewEvents free to try again later.
            UICharacter uiChar = GetUICharacter();
            if (uiChar == null) return false;

            // sName must name a private List<WgGroupSkill> field on UICharacter, or the cast
            // throws.
            object objList = CommFunc.GetPriField(uiChar, sName);
            List<WgGroupSkill> nodeList = (List<WgGroupSkill>)objList;

            foreach (WgGroupSkill nodeGp in nodeList)
            {
                Control control = nodeGp.Name;
                // The same handler serves mouse hover and keyboard selection, so either one
                // updates s_LastSkillNode.
                control.OnHover += SkillOnHover;
                control.OnKeySelect += SkillOnHover;

            }
            return true;
        }


        /// <summary>
        /// 列中前一個或後一個
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ls"></param>
        /// <param name="tag"></param>
        /// <param name="bIsNext"></param>
        /// <returns></returns>
        private static T FindNext<T>(List<T> ls, T tag, bool bIsNext)
        {
            // The match uses Equals, so with reference types the tag must be the same object. With
            // a one-element list the tag itself comes back.
            T tagNext = default(T);
            for (int i = 0; i < ls.Count; i++)
            {
                // Only the first match is used. For example, in [A,B,C] with tag C and bIsNext
                // true, index 3 wraps to 0 and gives A.
                if (ls[i].Equals(tag))
                {
                    int nNextIdx = bIsNext ? i + 1 : i - 1;
                    // Both directions wrap around: past the last item to the first, back from the
                    // first to the last. If the tag is not in the list, default(T) is returned.
                    if (nNextIdx >= ls.Count) { nNextIdx = 0; }
                    if (nNextIdx < 0) { nNextIdx = ls.Count - 1; }
                    tagNext = ls[nNextIdx];

                    break;
                }
            }

            return tagNext;
        }

        /// <summary>
        /// 戰鬥階段切換 NPC 目前使用的內功
        /// </summary>
        private static bool ChangeNeigong(bool bIsNext)
        {
            // Only works in battle. Outside battle, MovNext reorders skills or team members
            // instead.
            if (!GameGlobal.m_bBattle) { return false; }

            // By default the selected unit is used, but when the unit info panel is open, the unit
            // it shows (its private currentUnit) takes over.
            UnitTB unit = UnitControl.selectedUnit;
            if (UINGUI.instance.uiUnitInfo.isOn)
            {
                object obj = CommFunc.GetPriField(UINGUI.instance.uiUnitInfo, "currentUnit");
                unit = (UnitTB)obj;
            }
            if (unit == null) { return false; }
            // The controllability check applies only when the panel is closed, so a unit shown in
            // the panel is switched without it.
            if (!UINGUI.instance.uiUnitInfo.isOn)
            {
                if (!unit.IsControllable()) { return false; }
            }

            if (unit.unitNeigong == null) { return false; }

            // The next or previous neigong comes from the character's NeigongList, wrapping at
            // both ends through FindNext.
            NpcNeigong n = unit.characterData.GetNowUseNeigong();
            NpcNeigong n2 = FindNext(unit.characterData.NeigongList, n, bIsNext);

            // A single neigong, or no match, gives the same object back, and nothing is changed.
            if (n == n2) { return false; }
            // Exactly one neigong stays marked in use: the old flag is cleared before the new one
            // is set.
            n.bUse = false;
            n2.bUse = true;

            // The battle unit copies the new level and data and then re-initialises, so the change
            // applies in the current battle.
            unit.iNeigongLv = n2.iLevel;
            unit.unitNeigong = n2.m_Neigong;
            unit.InitNeigong();

            // The open info panel is redrawn so it shows the new neigong.
            if (UINGUI.instance.uiUnitInfo.isOn) UINGUI.instance.uiUnitInfo.Show(unit);

            return true;
        }

        /// <summary>
        /// 增武學，改排序
        /// </summary>
        /// <param name="bIsNext"></param>
        public static bool MovNext(bool bIsNext)
        {

            // In battle the same key cycles the unit's neigong instead of reordering anything.
            if (GameGlobal.m_bBattle) { return ChangeNeigong(bIsNext); }


            CtrlCharacter ctrlChar = null;
            CharacterData charData = GetCurCharacter(ref ctrlChar);
            if (charData == null) { return false; }

            // With a skill hovered, that skill is moved within its list, and the method returns
            // false whatever the move did.
            if (s_LastSkillNode != null) { MovSkill(bIsNext); return false; }

            // With no skill hovered, the viewed character moves one place in the team list, with
            // no wrap-around at either end.
            List<CharacterData> ls = GetTeamList();
            return SwapData<CharacterData>(ls, charData, bIsNext);
        }

        /// <summary>
        /// 取小隊
        /// </summary>
        /// <returns></returns>
        public static List<CharacterData> GetTeamList()
        {
            // The team list is TeamStatus's private m_TeamMemberList, and since it is returned by
            // reference, changes to it change the real team order.
            object objTeam = TeamStatus.m_Instance;
            List<CharacterData> lsTeam = (List<CharacterData>)CommFunc.GetPriField(objTeam, "m_TeamMemberList");
            return lsTeam;
        }

        private static CharacterData GetTeamFirst()
        {
            List<CharacterData> ls = GetTeamList();

            // An empty team gives null, so callers that dereference the leader need at least one
            // member.
            if (ls.Count == 0) { return null; }

            return ls[0];
        }


        /// <summary>
        /// 更換正確位置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ls"></param>
        /// <param name="tag"></param>
        /// <param name="bIsNext"></param>
        private static bool SwapData<T>(List<T> ls, T tag, bool bIsNext)
        {
            // Swaps the tag with its neighbour. For example, [A,B,C] with B and bIsNext true
            // becomes [A,C,B].
            for (int i = 0; i < ls.Count; i++)
            {
                if (ls[i].Equals(tag))
                {
                    int nNextIdx = bIsNext ? i + 1 : i - 1;
                    // There is no wrap-around here: the first item cannot move back and the last
                    // cannot move forward, and both return false.
                    if (nNextIdx >= ls.Count || nNextIdx < 0) { break; }
                    ls[i] = ls[nNextIdx];
                    ls[nNextIdx] = tag;

                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// 武學改排序
        /// </summary>
        /// <param name="bIsNext"></param>
        /// <returns></returns>
        private static bool MovSkill(bool bIsNext)
        {
            // Needs an entry remembered by SkillOnHover, and talents (no SkillData) cannot be
            // reordered.
            if (s_LastSkillNode == null) return false;

            PracticeDataNode node = s_LastSkillNode;
            if (node.SkillData == null) { return false; }

            CtrlCharacter ctrlChar = null;
            CharacterData charData = GetCurCharacter(ref ctrlChar);
            if (charData == null) { return false; }

            // 武學改排序
            if (node.SkillData.m_SkillType == NpcSkill.SkillType.Ability) // 武學
            {

                // The list entry is found by routine ID on the viewed character, so the swap moves
                // the character's own object.
                NpcRoutine nr = (NpcRoutine)node.SkillData;
                int nRoutineID = nr.m_Routine.m_iRoutineID;
                NpcRoutine nr2 = charData.GetRoutineData(nRoutineID);

                // The result of the swap is ignored, so a move past either end still refreshes and
                // returns true.
                SwapData<NpcRoutine>(charData.RoutineList, nr2, bIsNext);
            }

            // 內功改排序
            if (node.SkillData.m_SkillType == NpcSkill.SkillType.Neigong) // 內功
            {
                NpcNeigong n = (NpcNeigong)node.SkillData;
                int nNeigongID = n.m_Neigong.m_iNeigongID;
                NpcNeigong nn2 = charData.GetNeigongData(nNeigongID);

                SwapData<NpcNeigong>(charData.NeigongList, nn2, bIsNext);
            }

            // The controller and forms are refreshed, but totals are not recomputed, because only
            // the order changed.
            ctrlChar.UpdateCaracterData();
            GetUICharacter().ResetTwoForm();

            return true;
        }

        /// <summary>
        /// 完成戰鬥
        /// </summary>
        /// <returns></returns>
        public static bool EndBattle()
        {
            // Requires an active battle that has not ended yet and is past unit placement.
            if (!GameGlobal.m_bBattle || GameControlTB.battleEnded) return false;
            if (GameControlTB.IsUnitPlacementState()) { return false; }

            int nIsWin = 0;

            // The configured HP threshold is capped at 500000.
            int nWinHP = CfgMain.BtlWinOnHP;
            if (nWinHP > 500000) { nWinHP = 500000; }

            int nEnemyHP = 0;
            int nTeamCnt = 0;

            foreach (UnitTB unit in UnitControl.GetAllUnit())
            {
                if (GameControlTB.IsPlayerFaction(unit.factionID))
                {
                    nTeamCnt++;
                }
                else
                {
                    // The win flag passed to BattleEnded becomes 1 when any non-player unit's full
                    // HP is at or above the threshold, and 0 otherwise.
                    if (unit.fullHP >= nWinHP) { nIsWin = 1; }
                    nEnemyHP += unit.HP;
                }
            }

            int nArg = 0;
            // The enemy HP left is split evenly over player units with integer division. For
            // example, 300 plus 200 HP over 2 units adds 250 to each exploit. No player units
            // means nothing is added.
            if (nTeamCnt != 0) { nArg = nEnemyHP / nTeamCnt; }

            List<BattleExploits> ls = BattleControl.instance.m_teamExploitsList;
            foreach (BattleExploits exploit in ls)
            {
                exploit.fValue += nArg;
            }

            // The battle is ended through the game's own routine, with the computed flag.
            GameControlTB.BattleEnded(nIsWin);
            return true;
        }

        /// <summary>
        /// 加隊友
        /// </summary>
        /// <param name="nNpcID"></param>
        public static void AddToTeam(int nNpcID)
        {
            // A message is shown only when AddTeamMember reports success and the NPC's data can be
            // found.
            if (TeamStatus.m_Instance.AddTeamMember(nNpcID))
            {
                CharacterData charData = NPC.m_instance.GetCharacterData(nNpcID);
                if (charData != null)
                {
                    // The NPC name is shown wrapped in '#' characters.
                    string sMsg = string.Format("#{0}#", charData._NpcDataNode.m_strNpcName);
                    ShowMsg(sMsg);
                }
            }

        }

        /// <summary>
        /// 交換身體
        /// </summary>
        /// <returns></returns>
        public static bool SwapBody()
        {
            // Exchanges only the 3D model names of the viewed character and the team member at
            // SwapBodyIdx. Choosing the same character changes nothing.
            CtrlCharacter ctrlChar = null;
            CharacterData charData = GetCurCharacter(ref ctrlChar);
            if (charData == null) { return false; }

            List<CharacterData> ls = GetTeamList();
            // An index past the end of the team list returns false.
            int nTeamIt = CfgMain.SwapBodyIdx;
            if (nTeamIt >= ls.Count) { return false; }

            CharacterData charData2 = ls[nTeamIt];
            string strModel = charData._NpcDataNode.m_str3DModel;
            charData._NpcDataNode.m_str3DModel = charData2._NpcDataNode.m_str3DModel;
            charData2._NpcDataNode.m_str3DModel = strModel;

            string sMsg = string.Format("{0} <==> {1}", charData._NpcDataNode.m_strNpcName, charData2._NpcDataNode.m_strNpcName);
            ShowMsg(sMsg);

            // When SaveNpcData is on, the changed model names are written out through the NPC data
            // manager.
            if (CfgMain.SaveNpcData)
                s_NpcDataNodeMngr.Save();

            return true;

        }

        /// <summary>
        /// maincamera
        /// </summary>
        /// <returns></returns>
        private static GameObject GetMainCam()
        {
            return GameObject.FindWithTag("MainCamera");
        }

        /// <summary>
        /// 改變視角
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="rotation"></param>
        /// <param name="tilt"></param>
        public static void ChgCam(int distance, int rotation = 0, int tilt = 0)
        {
            // The camera is only changed when the player is free and FreeCamera is enabled.
            if (!GameParam.CheckPlayerFree(false)) { return; }
            if (!CfgMain.FreeCamera) { return; }

            UnityEngine.GameObject mainCameraObj = GetMainCam();
            if (mainCameraObj == null) { return; }

            OrbitCam orbitCam = mainCameraObj.GetComponentInChildren<OrbitCam>();
            if (orbitCam == null) { return; }

            // On the big map, each distance step is ten times larger. For example, a step of 2
            // becomes 20.
            if (GameGlobal.m_bBigMapMode) { distance *= 10; }
            orbitCam.Distance += distance;
            orbitCam.Rotation += rotation;
            orbitCam.Tilt += tilt;

            // With DisCamLmt on, reaching the maximum distance raises the maximum by the same
            // step, so zooming out can go on.
            if (orbitCam.Distance >= orbitCam.MaxDistance && CfgMain.DisCamLmt)
            {
                orbitCam.MaxDistance += distance;
            }

            // DisCamLmt also widens rotation and tilt limits to -180..180 on every call.
            if (CfgMain.DisCamLmt)
            {
                orbitCam.MinRotation = orbitCam.MinTilt = -180;
                orbitCam.MaxRotation = orbitCam.MaxTilt = 180;
            }

        }

        /// <summary>
        /// 聊天欄
        /// </summary>
        /// <param name="sText"></param>
        public static void ShowMsg(string sText)
        {
            // Battle messages go to the battle UI and all others to the map message window, and
            // the choice follows the battle flag alone.
            if (GameGlobal.m_bBattle)
            {
                UINGUI.DisplayMessage(sText);
            }
            else
            {
                UIMapMessage msg = Game.UI.Get<UIMapMessage>();
                msg.SetMsg(sText);
            }

        }

        /// <summary>
        /// Player GameObject
        /// </summary>
        /// <returns></returns>
        private static GameObject GetPlayer()
        {
            return GameObject.FindGameObjectWithTag("Player");
        }

        /// <summary>
        /// Player FSM
        /// </summary>
        /// <returns></returns>
        public static PlayerFSM GetPlayerFSM()
        {
            // The player's state machine is a private m_PlayerFSM field on the current
            // PlayerController instance.
            Component plc = PlayerController.m_Instance;
            PlayerFSM plfsm = (PlayerFSM)CommFunc.GetPriField(plc, "m_PlayerFSM");
            return plfsm;
        }

        /// <summary>
        /// 置換 NPC 模型(程式)
        /// </summary>
        public static void CreateModel(string sModelPrefab, bool bPlayer)
        {
            // Models are only replaced in normal field scenes, not in battle or on the big map.
            if (GameGlobal.m_bBattle || GameGlobal.m_bBigMapMode) { return; }

            // A name shorter than 3 characters falls back to the team leader's model.
            if (sModelPrefab.Length < 3)
            {
                sModelPrefab = GetTeamFirst()._NpcDataNode.m_str3DModel;
            }

            // The prefab suffix is added only when it is missing. For example, "abc" becomes
            // "abc_ModelPrefab", while a full prefab name stays unchanged.
            if (!sModelPrefab.Contains("_ModelPrefab"))
            {
                sModelPrefab += "_ModelPrefab";
            }

            GameObject goOld = GetPlayer();
            if (goOld == null) { return; }

            // The old player's local position and rotation are kept so the new model can take its
            // place.
            Vector3 vec = goOld.transform.localPosition;
            Quaternion rot = goOld.transform.localRotation;

            // An unknown prefab name returns before anything in the scene is changed.
            UnityEngine.Object original = Game.g_ModelBundle.Load(sModelPrefab) as GameObject;
            if (original == null) { return; }

            // Tag and layer 8 are set on the clone, and the tag is "Player" for the player and
            // "Npc" otherwise.
            GameObject goNew = UnityEngine.Object.Instantiate(original, new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
            goNew.name = original.name;
            goNew.tag = bPlayer ? "Player" : "Npc";
            goNew.layer = 8;

            goNew.transform.localEulerAngles = new Vector3(0f, GameGlobal.m_fDir, 0f);
            // Parenting happens before the saved local position and rotation are applied, so those
            // values are relative to the old object's parent.
            goNew.transform.parent = goOld.transform.parent;

            goNew.transform.localPosition = vec;
            goNew.transform.localRotation = rot;

            // A non-player model is scaled by the ModelScale setting and the method returns,
            // leaving the old player object in place.
            if (!bPlayer)
            {
                int nModelScale = CfgMain.ModelScale;
                float fScale = CommFunc.ToHalf(nModelScale);
                goNew.transform.localScale *= fScale;

                return;
            }

            // For the player, the new object gets a working PlayerController, and its collider and
            // model names are set to the main player's name.
            MakeSurePlayer(goNew);
            PlayerController plc = goNew.GetComponent<PlayerController>();
            NpcCollider npcCollider = goNew.GetComponent<NpcCollider>();
            if (plc != null)
            {
                plc.m_strModelName = GameGlobal.m_strMainPlayer;
                if (npcCollider != null) npcCollider.enabled = true;
            }
            if (npcCollider != null)
            {
                npcCollider.m_strModelName = GameGlobal.m_strMainPlayer;
                npcCollider.enabled = false;
            }

            // Portal effects are pointed at the new player before the old object is deactivated
            // and destroyed.
            MakeSurePortalEffect(plc);
            goOld.SetActive(false);
            UnityEngine.Object.Destroy(goOld);

            ShowMsg("Created");
            // The new object is remembered in lastGameObject and is not read again in this class.
            lastGameObject = goNew;

        }

        /// <summary>
        /// 修正所有 PortalEffect 的追蹤玩家
        /// </summary>
        /// <param name="plc"></param>
        private static void MakeSurePortalEffect(PlayerController plc)
        {
            // Every PortalEffect in the scene gets its private "Player" field set to the new
            // controller's transform.
            PortalEffect[] arPeff = UnityEngine.Object.FindObjectsOfType<PortalEffect>();
            foreach (PortalEffect peff in arPeff)
            {
                if (peff != null)
                {
                    CommFunc.SetPriField(peff, "Player", plc.transform);
                }
                else
                {
                    ShowMsg("Cant' Find portalEffect");
                }
            }
        }

        /// <summary>
        /// 用它才能動
        /// </summary>
        /// <param name="goPlayer"></param>
        private static bool MakeSurePlayer(GameObject goPlayer)
        {
            // A missing PlayerController is added together with a CharacterController.
            PlayerController plc = goPlayer.GetComponent<PlayerController>();
            if (plc == null)
            {
                plc = (PlayerController)goPlayer.AddComponent(typeof(PlayerController));
                plc.gameObject.AddComponent(typeof(CharacterController));
            }

            // The static instance is set first, so game code using PlayerController.m_Instance,
            // including GetPlayerFSM, reaches the new controller.
            PlayerController.m_Instance = plc;
            // Awake is invoked through reflection before Init and ReSetMoveDate, so the
            // component's fields are set up before it moves.
            CommFunc.RunPriMethod(plc, "Awake"); // 必要的，它會 Init 出新欄位
            plc.Init();
            plc.ReSetMoveDate();

            // 放大模型若有刀光剪影，得關了它
            MeleeWeaponTrail[] arTrail = goPlayer.GetComponents<MeleeWeaponTrail>();
            // Weapon trails on the object and its children are stopped from emitting.
            foreach (MeleeWeaponTrail trail in arTrail)
            {
                trail.Emit = false;
            }
            arTrail = goPlayer.GetComponentsInChildren<MeleeWeaponTrail>();
            foreach (MeleeWeaponTrail trail in arTrail)
            {
                trail.Emit = false;
            }

            return true;

        }

        /// <summary>
        /// 取事件
        /// </summary>
        /// <param name="nEvID"></param>
        /// <returns></returns>
        private static QuestNode GetBigMapEventNode(int nEvID)
        {
            // 事件 1: Index 0.
            int nIdx = nEvID - 1;
            // The event number counts from 1 in the list last built by GetBigMapEvent. For
            // example, 1 maps to index 0, and numbers past the end give null.
            if (nIdx < s_CurBigMapEvent.Count)
            {
                return s_CurBigMapEvent[nIdx];
            }
            return null;
        }

        /// <summary>
        /// 是否有指定事件
        /// </summary>
        /// <param name="nEvID"></param>
        /// <returns></returns>
        public static bool IsBigMapEventOpen(int nEvID)
        {
            // An event counts as open simply when its number exists in the cached list.
            return GetBigMapEventNode(nEvID) != null;

        }

        /// <summary>
        /// 取事件名稱
        /// </summary>
        /// <param name="nEvID"></param>
        /// <returns></returns>
        public static string GetBigMapEventName(int nEvID)
        {
            QuestNode qn = GetBigMapEventNode(nEvID);
            // A missing event gives an empty name rather than null.
            if (qn == null) { return ""; }
            return qn.m_strQuestName;
        }

        /// <summary>
        /// 當前大地圖事件
        /// </summary>
        public static List<QuestNode> GetBigMapEvent()
        {
            // Priority events are collected separately and appended after all others.
            List<QuestNode> lsPrior = new List<QuestNode>();
            // The shared cache is cleared and rebuilt on every call, so numbered lookups follow
            // the most recent build.
            s_CurBigMapEvent.Clear();

            MissionStatus mqInstance = MissionStatus.m_instance;

            Dictionary<string, QuestNode> dic = QuestDataManager.Singleton.m_BigMapQuestList;

            foreach (KeyValuePair<string, QuestNode> kv in dic)
            {
                QuestNode qn = kv.Value;

                // Quests that CheckCollectionQuest reports as done are left out.
                bool bOk = mqInstance.CheckCollectionQuest(qn.m_strQuestID);
                if (bOk) { continue; }

                // Priority is computed for each quest, but it only matters for quests whose open
                // conditions pass.
                bool bIsPrior = mqInstance.CheckPriority(qn.m_QuestOpenNodeList);
                bool bIsOpen = ConditionManager.CheckCondition(qn.m_QuestOpenNodeList, true);


                if (!bIsOpen) { continue; }

                // For example, with open quests A (priority), B and C, the list becomes [B, C, A],
                // so A is event 3.
                if (bIsPrior)
                {
                    lsPrior.Add(qn);
                }
                else
                {
                    s_CurBigMapEvent.Add(qn);
                }

            }
            // The priority quests are added at the end of the cache.
            if (lsPrior.Count > 0)
            {
                s_CurBigMapEvent.AddRange(lsPrior);
            }

            // The cache list itself is returned, so a later call also changes the list a caller is
            // holding.
            return s_CurBigMapEvent;
        }

        /// <summary>
        /// 運行大地圖事件
        /// ※ 但結果是進到個 CG 跑不完
        /// </summary>
        /// <param name="nEvID"></param>
        /// <returns></returns>
        public static bool RunBigMapEvent(int nEvID)
        {
            QuestNode qn = GetBigMapEventNode(nEvID);
            if (qn == null) { return false; }


            // On the big map, the player's current position is stored as the transfer position
            // before the talk starts.
            if (GameGlobal.m_bBigMapMode)
            {
                GameGlobal.m_TransferPos = PlayerController.m_Instance.transform.position;
            }

            UITalk ut = Game.UI.Get<UITalk>();

            // The quest runs by giving its m_strGetManager value to the talk UI.
            ut.SetTalkData(qn.m_strGetManager);

            return true;
        }

        /// <summary>
        /// 運行修煉、任俠
        /// </summary>
        public static void RunRomur()
        {
            // Does nothing until YoungHeroTime exists.
            if (YoungHeroTime.m_instance == null) return;

            // With NoRomurNPC set, the round is just advanced by one. Otherwise the random NPC
            // activities run.
            if (CfgMain.NoRomurNPC)
                YoungHeroTime.m_instance.AddRound(1); // 不分配
            else
                NpcRandomEvent.SetNpcListDoSomething(); // 四兄弟分配 No
            // Random quests are rolled either way.
            MissionStatus.m_instance.RandomRomurQuest();



        }


        /// <summary>
        /// 播音
        /// </summary>
        /// <param name="nNpcID"></param>
        /// <returns></returns>
        public static bool PlaySound(int nNpcID)
        {
            AudioClip audioClip = null;
            string path;
            // test.ogg in the default path is loaded once and kept in the static audioClip, and
            // every later call reuses it.
            if (GameEngine.audioClip == null)
            {
                path = CommFunc.GetDefaultPath();
                WWW www = new WWW("file:///" + path + "/test.ogg");
                GameEngine.audioClip = www.audioClip;
            }
            audioClip = GameEngine.audioClip;
            float fSecond = audioClip.length;

            // 把播放器藏起來
            if (SoundPlayer == null) SoundPlayer = new GameObject("SoundPlayer");

            // A single hidden SoundPlayer object with one AudioSource is created once and reused
            // on each call.
            AudioSource source = SoundPlayer.GetComponent<AudioSource>();
            if (source == null) source = SoundPlayer.AddComponent<AudioSource>();

            // A maximum minDistance and ignoreListenerVolume make the clip play at the game's
            // sound setting wherever the listener is.
            source.minDistance = float.MaxValue;
            source.playOnAwake = false;
            source.volume = GameGlobal.m_fSoundValue;
            source.ignoreListenerVolume = true;
            source.clip = audioClip;
            source.loop = false;
            source.Play();

            return true;
        }

        /// <summary>
        /// 武學高手
        /// </summary>
        public static void RankList()
        {
            if (!GameParam.CheckPlayerFree(false)) { return; }

            // A setting of 0 means the default of 10 rows.
            int nShowCnt = CfgMain.RankListCnt; // 一開始想由 NPC 變的
            if (nShowCnt == 0) nShowCnt = 10;

            // The row count is capped at the number of characters in the sorted list.
            List<CharacterData> lsChar = clsNpcDataNodeMngr.Sort();
            if (lsChar.Count < nShowCnt) nShowCnt = lsChar.Count;


            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < nShowCnt; i++)
            {
                CharacterData cd = lsChar[i];
                // Monsters are skipped but still use up a row, so the list can have fewer lines
                // and gaps in its rank numbers.
                if (cd.NpcType == eNPCType.Monster) { continue; }

                string sName = NpcDataManager.Singleton.GetNpcName(cd.iNpcID);
                int nNameLen = sName.Length;

                // 滿12格
                int nPreLen = 8 - nNameLen * 2;
                // Names are padded to eight columns, counting each character as two: a 2-character
                // name gets 4 spaces, and names of 4 or more characters get none.
                if (nPreLen > 0)
                {
                    sName += "".PadRight(nPreLen);
                }

                // Each line shows rank, name, full HP and full SP in colour, with '*' marking the
                // player's own character.
                sb.AppendFormat("{0,2} {1} HP {2} / SP {3} {4}", i + 1, sName, ForamtColor(CharacterDataEx.GetFullHP(cd), 0x405600), ForamtColor(CharacterDataEx.GetFullSP(cd), 0x808000), (cd.NpcType == eNPCType.Self) ? '*' : ' ');
                sb.AppendLine();
            }

            clsTalkMngr.ShowMsg(sb.ToString());


        }

        /// <summary>
        /// NGUI 彩色
        /// </summary>
        /// <param name="s"></param>
        /// <param name="clr"></param>
        /// <returns></returns>
        public static string ForamtColor(object s, int clr)
        {
            // Builds NGUI colour markup with the colour as six hex digits. For example, 0xFF0000
            // with "ON" gives "[c][FF0000]ON[/c]", and 0xFF gives "0000FF".
            return string.Format("[c][{0:X6}]{1}[/c]", clr, s);
        }

        /// <summary>
        /// 壓在當前滑鼠，一開始要 Yield 1-2 frame
        /// </summary>
        /// <returns></returns>
        public static bool SetTalkNpc(string sTalkGroupNode)
        {
            // Returns false when the talk UI is missing or the player is busy.
            UITalk uTalk = Game.UI.Get<UITalk>();
            if (uTalk == null) return false;

            if (!GameParam.CheckPlayerFree(false)) { return false; }
            uTalk.SetTalkMsg(sTalkGroupNode);

            return true;
        }

        /// <summary>
        /// 瞬移
        /// </summary>
        public static void Teleport()
        {
            // Needs CtrlTelept in the config and a free player.
            if (!CfgMain.CtrlTelept) { return; }

            if (!GameParam.CheckPlayerFree(false)) { return; }

            PlayerFSM plFsm = GetPlayerFSM();
            if (plFsm == null) { return; }

            // The FSM's private transform is moved straight to the private destination of the
            // current move order.
            Transform transform = (Transform)CommFunc.GetPriField(plFsm, "m_Transform");
            Vector3 destPosition = (Vector3)CommFunc.GetPriField(plFsm, "m_DestPosition");
            transform.position = destPosition;

            // Movement is stopped and reset after the jump, so the FSM does not keep walking from
            // the old route.
            plFsm.StopMove();
            plFsm.ReSetMoveDate();
            ShowMsg("Teleport");
        }

        /// <summary>
        /// 置換 NPC 模型
        /// </summary>
        /// <param name="bIsLoad"> 進場景一開始變換時指定 true，入畫面看到是正確模型   </param>
        public static void CreateModel(bool bIsLoad)
        {
            // The steps that follow run only in field scenes with RplModelPrefab enabled.
            if (GameGlobal.m_bBattle || GameGlobal.m_bBigMapMode) { return; }
            if (!CfgMain.RplModelPrefab) { return; }
            // On scene load, the model is replaced only when AutoRplModel is also on.
            if (bIsLoad && !CfgMain.AutoRplModel) { return; }

            // On load, the saved CurModelPrefab is applied, which is an empty-or-short name that
            // falls back to the leader.
            string sModelPrefab = CfgMain.CurModelPrefab; // 先用非同動態庫，因為不知若 LOAD 此模型會怎? 未測
            // A manual call cycles to the next team member's model instead.
            if (!bIsLoad)
            {
                sModelPrefab = GetNextModel();
            }

            // The player's model is replaced, then the speed settings are applied again through
            // UpdateSpeed.
            CreateModel(sModelPrefab, true);
            CfgMain.UpdateSpeed();

        }

        /// <summary>
        /// 取下 3D 名稱，下個開在爽
        /// 目前 XXX530_ModelPrefab
        /// TeamList [
        /// 杜天衡/XXX530/pc1/?x/tag:leader
        /// 上官晴/XXX531/?/0/tag:role
        /// 杜劍泉/XXX532/pc4/0
        /// ]
        /// </summary>
        /// <returns></returns>
        private static string GetNextModel()
        {
            // An empty saved model name starts the cycle from the main player's model.
            string sCurModel = CfgMain.CurModelPrefab;
            if (sCurModel.Length == 0)
            {
                sCurModel = GameGlobal.m_strMainPlayer;
            }

            bool bIsNext = false;
            // Walks the team list: after the current model is found, the next member's model is
            // taken. If the match is the last member, the leader's model set at the match is kept,
            // so the cycle wraps around.
            foreach (CharacterData cd in GetTeamList())
            {
                if (bIsNext)
                {
                    sCurModel = cd._NpcDataNode.m_str3DModel;
                    break;
                }
                if (cd._NpcDataNode.m_str3DModel == sCurModel)
                {
                    bIsNext = true;

                    // For example, with team models [A,B,C], B goes to C and C goes to A. A name
                    // not in the team is returned unchanged.
                    sCurModel = GetTeamFirst()._NpcDataNode.m_str3DModel;
                }
            }
            // The result is saved in the config, so the next call continues the cycle from it.
            CfgMain.CurModelPrefab = sCurModel;
            return sCurModel;
        }

        /// <summary>
        /// 暫時的 Debug 地方
        /// </summary>
        public static void TestCmd()
        {
            // Doubles the player object's scale, sets m_bAffterMode, and reloads all NPC data
            // through the manager created in InitNewEvents.
            GameObject player = GetPlayer();
            player.transform.localScale *= 2;
            GameGlobal.m_bAffterMode = true;

            s_NpcDataNodeMngr.Load();
            ShowMsg("Reload All NPC Data");
        }

        #region Fields

        /// <summary>
        /// 動態設定的武學 node.
        /// </summary>
        private static PracticeDataNode s_LastSkillNode = null;

        /// <summary>
        /// NpcDataNode Manager
        /// </summary>
        private static clsNpcDataNodeMngr s_NpcDataNodeMngr = null;

        /// <summary>
        /// Last player object made by CreateModel.
        /// </summary>
        private static GameObject lastGameObject = null;

        /// <summary>
        /// 快取大地圖事件
        /// </summary>
        private static List<QuestNode> s_CurBigMapEvent = new List<QuestNode>();


        /// <summary>
        /// 播音用
        /// </summary>
        private static GameObject SoundPlayer = null;

        /// <summary>
        /// 儲存 OggSound
        /// </summary>
        private static AudioClip audioClip = null;




        #endregion

    }
}
