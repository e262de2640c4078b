/*
 * Holds runtime hooks and settings for the game. CfgParam is the central object: Save writes every
 * public property to an INI store by reflection, and Load reads them back through the property
 * setters. Those setters have side effects: some write game globals, some swap game methods for
 * replacements, and some overwrite bytes at a game method's entry point. The NPC data manager
 * copies the game's private NPC list to XML and puts saved nodes back into that same list. The
 * remaining helpers rank characters by HP plus SP, decide whether a map NPC shows, copy an NPC's
 * items into a store, and show free text as a dialogue.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;
using System.Xml.Serialization;
using Heluo.Data;
using Heluo.Wulin;
using Heluo.Trinity;
using Heluo.Wulin.UI;

namespace XiakeEx
{
    public class AnimationPlay
    {
        public static void BeforePlay(Animation ani, string sName)
        {
        }
    }

    /// <summary>
    /// Hooks around asset loading; s_lastName is shared static state, so it holds the name from the
    /// most recent Preload call.
    /// </summary>
    public class AssetLoad
    {
        private static string[] a_Org = new string[]{"Xyg_NEW_Xuan", "wd_pupil@skill02", "WD_older@stand02"};
        private static string[] a_Chg = new string[]{"Player", "WD_Fang@stand02", "WD_Fang@stand02", "Monkey@idle01", "BEAR_BABY@idle01"};
        static string s_lastName = "";

        public static void Preload(ref string sName)
        {
            // Records the requested name before anything else, so s_lastName holds it even when
            // the name passed back to the caller is unchanged.
            s_lastName = sName;
            if (false)
            {
                for (int i = 0; i < a_Org.Length; i++)
                {
                    if (sName.StartsWith(a_Org[i]))
                    {
                        sName = sName.Replace(a_Org[i], a_Chg[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the loaded object unchanged; a null result is passed through as null.
        /// </summary>
        public static UnityEngine.Object EndLoad(UnityEngine.Object obj)
        {
            if (obj == null)
            {
                return null;
            }
            return obj;
        }
    }

    /// <summary>
    /// Persisted options. Most are plain auto-properties, but any property whose setter touches
    /// game state applies that change whenever it is assigned, and that includes every Load.
    /// </summary>
    public class CfgParam
    {
        #region Save+Load------------------------------------------------------------------------
        public void Save()
        {
            SaveOrLoad(true);
        }
        /// <summary>
        /// Timescale and movement speed are refreshed after reading because the speed-related
        /// properties only store numbers; nothing applies them until these calls run.
        /// </summary>
        public void Load()
        {
            SaveOrLoad(false);
            UpdateTime();
            UpdateSpeed();
        }
        /// <summary>
        /// Goes over every public property of the runtime type. A missing INI key reads as "0", so
        /// strings become "0", bools become false and numbers become 0. One try wraps the whole
        /// loop, so an exception from any getter or setter silently skips all properties after it.
        /// </summary>
        void SaveOrLoad(bool bSave)
        {
            try
            {
                Type t = this.GetType();
                PropertyInfo[] pArray = t.GetProperties();
                foreach (PropertyInfo p in pArray)
                {
                    if (bSave)
                    {
                        CommFunc.SetINI(p.Name, p.GetValue(this, null));
                    }
                    else
                    {
                        // Any property type that is neither string nor bool is parsed with
                        // CommFunc.atoi, so a new property of another type, such as float, needs
                        // its own branch here.
                        string sVal = CommFunc.GetINI(p.Name, "0");
                        if (p.PropertyType.Equals(typeof(String))) p.SetValue(this, sVal, null);
                        else if (p.PropertyType.Equals(typeof(Boolean))) p.SetValue(this, (sVal == "1"), null);
                        else p.SetValue(this, CommFunc.atoi(sVal), null);
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion
        #region Properties-----------------------------------------------------------------------
        /// <summary>
        /// 难度
        /// </summary>
        public int BattleDiff
        {
            get
            {
                return GameGlobal.m_iBattleDifficulty;
            }
            set
            {
                GameGlobal.m_iBattleDifficulty = value;
            }
        }

        public int ResetDiff
        { get; set; }

        /// <summary>
        /// 跳过动画
        /// </summary>
        /// <value><c>true</c> if jump movie; otherwise, <c>false</c>.</value>
        public bool JumpMovie
        {
            get
            {
                return GameGlobal.m_bCanJumpMovie;
            }
            set
            {
                GameGlobal.m_bCanJumpMovie = value;
            }
        }

        public bool CtrlTelept
        { get; set; }

        /// <summary>
        /// 晕眩召唤
        /// </summary>
        public bool StunGiddySummon
        { get; set; }

        /// <summary>
        /// 需要晕眩才能召唤
        /// </summary>
        public bool SummonNeedGiddy
        { get; set; }

        /// <summary>
        /// NPC数据存MEM
        /// </summary>
        public bool SaveNpcData
        { get; set; }

        /// <summary>
        /// 自由镜头
        /// </summary>
        public bool FreeCamera
        { get; set; }

        /// <summary>
        /// 解除对镜头的限制
        /// </summary>
        public bool DisCamLmt
        { get; set; }

        /// <summary>
        /// 战斗胜利的HP
        /// </summary>
        public int BtlWinOnHP
        { get; set; }

        /// <summary>
        /// 体型
        /// </summary>
        public int SwapBodyIdx
        { get; set; }

        public int ModelScale
        { get; set; }

        /// <summary>
        /// 模型
        /// </summary>
        public string ModelPrefab
        { get; set; }

        /// <summary>
        /// 排行榜人数
        /// </summary>
        public int RankListCnt
        { get; set; }

        /// <summary>
        /// 镜头移动速度
        /// </summary>
        public int CamSpeed
        { get; set; }

        /// <summary>
        /// 测试用保存数据
        /// </summary>
        public int TestData
        { get; set; }

        /// <summary>
        /// 测试用保存数据2
        /// </summary>
        public bool TestFlag
        { get; set; }

        /// <summary>
        /// 测试用的保存数据
        /// </summary>
        public string TestText
        { get; set; }

        public bool ShowItemOnHP
        { get; set; }

        public bool NoRomurNPC
        { get; set; }

        public bool NumAlwaysSwap
        { get; set; }

        /// <summary>
        /// 强制掉落
        /// </summary>
        public bool AlwaysDropItem
        { get; set; }

        /// <summary>
        /// 扩展技能范围
        /// </summary>
        public bool AppendSkillAera
        { get; set; }

        /// <summary>
        /// 速度控制
        /// </summary>
        public bool SpeedCtrl
        { get; set; }

        /// <summary>
        /// 回合战速度
        /// </summary>
        public int MyRndSpeed
        { get; set; }

        /// <summary>
        /// 回合战速度
        /// </summary>
        public int EmyRndSpeed
        { get; set; }

        /// <summary>
        /// 移动速度
        /// </summary>
        public int MovSpeed
        { get; set; }

        /// <summary>
        /// Reapplies the stored movement speed to the player; it is called from Load, so it uses
        /// the value just read.
        /// </summary>
        public void UpdateSpeed()
        {
            UpdateSpeed(this.MovSpeed);
        }

        /// <summary>
        /// Does nothing during battle or when no player FSM exists yet. Otherwise it scales the
        /// value: with SpeedCtrl off the base is 1, and a 0 also becomes 1. For example, MovSpeed 3
        /// with SpeedCtrl on gives 3*5=15 normally and 15*5=75 in big-map mode; with SpeedCtrl off
        /// it gives 5 or 25.
        /// </summary>
        void UpdateSpeed(int speed)
        {
            if (GameGlobal.m_bBattle) return;
            PlayerFSM pfsm = GameEngine.GetPlayerFSM();
            if (pfsm == null) return;
            if (!SpeedCtrl) speed = 1;
            if (speed == 0) speed = 1;
            speed *= 5;
            if (GameGlobal.m_bBigMapMode) speed *= 5;
            pfsm.SetSpeed(speed, 0.5f);
        }

        /// <summary>
        /// Uses the side-specific round speed only in battle, outside unit placement, with
        /// SpeedCtrl on and without bForceToOne. Every other case resets Time.timeScale to 1.
        /// </summary>
        public void UpdateTime(bool bForceToOne = false)
        {
            if (SpeedCtrl && GameGlobal.m_bBattle && !GameControlTB.IsUnitPlacementState() && !bForceToOne)
            {
                // Picks MyRndSpeed on the player's turn and EmyRndSpeed otherwise, so this must be
                // called again whenever the turn changes.
                float fSpeed = CommFunc.ToHalf(GameControlTB.IsPlayerTurn() ? MyRndSpeed : EmyRndSpeed);
                Time.timeScale = fSpeed;
                return;
            }
            Time.timeScale = 1.0f;
        }

        /// <summary>
        /// 开启全部地图
        /// </summary>
        public bool OpenAllMap
        {
            // The state lives in the game's own code and not in a field: it reads bytes at a fixed
            // 0xD0 offset from the entry of BigMapNode.Start.
            get
            {
                var iCurPtr = CommFunc.GetFnPtr(typeof(Heluo.Wulin.BigMapNode), "Start");
                iCurPtr += 0xD0;
                var arCur = new byte[4];
                CommFunc.ReadMemory(iCurPtr, arCur);
                //判断状态
                if (arCur[0] != 0x74 && arCur[0] != 0x90)
                    return false;

                // Reports enabled only for the 0x90 first byte; any first byte other than the two
                // known values also reads as false.
                if (arCur[0] == 0x90)
                    return true;
                return false;
            }
            // Reads first and leaves memory alone unless the first byte is one of the two
            // recognised values. This keeps a write off code whose layout does not match.
            set
            {
                var iCurPtr = CommFunc.GetFnPtr(typeof(Heluo.Wulin.BigMapNode), "Start");
                iCurPtr += 0xD0;
                var arCur = new byte[6];
                CommFunc.ReadMemory(iCurPtr, arCur);
                if (arCur[0] != 0x74 && arCur[0] != 0x90)
                    return;
                if (value)
                {
                    // 90 90
                    arCur = new byte[] { 0x90, 0x90, 0xC6, 0x47, 0x34, 0x01 };
                }
                else
                {
                    // 74 04
                    arCur = new byte[] { 0x74, 0x04, 0xC6, 0x47, 0x34, 0x00 };
                }
                // Both sequences are six bytes long, so switching on and off overwrites exactly
                // the same range.
                CommFunc.WriteMemory(iCurPtr, arCur);

            }
        }

        /// <summary>
        /// 高亮物品
        /// </summary>
        public bool HighlightItem
        {
            get
            {
                return HasInnerFnChg(typeof(Heluo.Wulin.UI.MouseEventCube), "CheckItemShowEffect");
            }
            set
            {
                ChgInnerFn(typeof(Heluo.Wulin.UI.MouseEventCube), "CheckItemShowEffect", value, new byte[] { 0x31, 0xC0, 0x40, 0xC3 }, new byte[] { 0x55, 0x8B, 0xEC, 0x53 });
            }
        }

        /// <summary>
        /// 取消队伍限制
        /// </summary>
        public bool DisTeamLimit
        {
            get
            {
                return HasInnerFnChg(typeof(Heluo.Wulin.TeamStatus), "CheckTeamMemberAmount");
            }
            set
            {
                // The backpack method replacement is requested only when turning on. Turning off
                // here only writes back the original entry bytes of CheckTeamMemberAmount.
                if (value) CommFunc.ReplaceMethod(typeof(Heluo.Wulin.UI.CtrlBackpack), typeof(RplCls.clsCtrlBackpack), "CheckMemberCanUse", value);
                ChgInnerFn(typeof(Heluo.Wulin.TeamStatus), "CheckTeamMemberAmount", value, new byte[] { 0x31, 0xC0, 0x40, 0xC3 },
                    new byte[] { 0x55, 0x8B, 0xEC, 0x83 });
            }
        }

        public bool Dis4Measurement
        {
            get
            {
                return HasInnerFnChg(typeof(UnitTB), "Calculate4Measurements");
            }
            set
            {
                ChgInnerFn(typeof(UnitTB), "Calculate4Measurements", value, new byte[] { 0x31, 0xC0, 0xC3 }, new byte[] { 0x55, 0x8B, 0xEC });
            }
        }

        /// <summary>
        /// 取消敌人混乱
        /// </summary>
        public bool DisEnemyConfuse
        {
            get
            {
                return HasInnerFnChg(typeof(UnitTB), "Confuse");
            }
            set
            {
                ChgInnerFn(typeof(UnitTB), "Confuse", value, new byte[] { 0xC3 }, new byte[] { 0x55 });
            }
        }

        /// <summary>
        /// Treats a method as changed when its first byte is not 0x55. Every restore sequence
        /// passed to ChgInnerFn starts with 0x55, so this getter agrees with the last value set.
        /// </summary>
        static bool HasInnerFnChg(Type t, string sFnName)
        {
            var iCurPtr = CommFunc.GetFnPtr(t, sFnName);
            var arCur = new byte[1];
            CommFunc.ReadMemory(iCurPtr, arCur);
            return arCur[0] != 0x55;
        }

        /// <summary>
        /// Writes aDst to enable and aSrc to restore. In every call here the two arrays have the
        /// same length, so a restore covers all the bytes the enable wrote.
        /// </summary>
        static void ChgInnerFn(Type t, string sFnName, bool bChg, byte[] aDst, byte[] aSrc)
        {
            var iCurPtr = CommFunc.GetFnPtr(t, sFnName);
            // 禁用逻辑函数
            var arCur = new byte[aSrc.Length];
            CommFunc.ReadMemory(iCurPtr, arCur); //PUSH EBP
            // Proceeds only when the first byte at the entry already matches the original or the
            // replacement. Unrecognised content is left untouched, and a repeated set is harmless.
            if (arCur[0] != aSrc[0] && arCur[0] != aDst[0])
                return;
            var arNew = bChg ? aDst : aSrc;
            CommFunc.WriteMemory(iCurPtr, arNew);
        }

        /// <summary>
        /// 快速加载场景
        /// </summary>
        bool m_QuickLoadScene;
        /// <summary>
        /// Unlike the byte patches, this getter returns a cached flag and does not inspect the
        /// game, so it reflects only the last value assigned.
        /// </summary>
        public bool QuickLoadScene
        {
            get
            {
                return m_QuickLoadScene;
            }
            set
            {
                // The replacement is applied before the flag is stored, so an exception here
                // leaves the old cached value.
                CommFunc.ReplaceMethod(typeof(Heluo.Wulin.Game), typeof(RplCls.clsGame), "LoadScene", value);
                m_QuickLoadScene = value;
            }
        }

        bool m_RplVoice;

        /// <summary>
        /// 人声替换
        /// </summary>
        public bool RplVoice
        {
            get
            {
                return m_RplVoice;
            }
            // The method swap runs on every assignment, including the one made by Load. The cached
            // m_RplVoice is what the getter and Save report.
            set
            {
                CommFunc.ReplaceMethod(typeof(UnitTBAudio), typeof(RplCls.clsUnitTBAudio), "PlaySound", value);
                m_RplVoice = value;
            }
        }

        /// <summary>
        /// 人声播放控制
        /// </summary>
        public int RplVoiceVal
        { get; set; }

        /// <summary>
        /// 是否替换模型
        /// </summary>
        public bool RplModelPrefab
        { get; set; }

        /// <summary>
        /// 自动替换模型
        /// </summary>
        public bool AutoRplModel
        { get; set; }

        /// <summary>
        /// 当前模型前缀
        /// </summary>
        public string CurModelPrefab
        { get; set; }

        public bool AutoFstRnd
        { get; set; }

        #endregion
        #region GetSetVal-----------------------------------------------------------------------
        /// <summary>
        /// Looks the field up on the runtime type of obj, public or not. It returns null when no
        /// instance field has that name.
        /// </summary>
        static System.Reflection.FieldInfo GetField<T>(ref T obj, string sName)
        {
            Type ty = obj.GetType();
            var fd = ty.GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            return fd;
        }

        /// <summary>
        /// Yields 0 when the field is missing. The unboxing cast throws if the field exists but is
        /// not an int.
        /// </summary>
        static int GetIntVal<T>(ref T obj, string sName)
        {
            var fd = GetField<T>(ref obj, sName);
            if (fd == null) return 0;
            return (int)fd.GetValue(obj);
        }

        /// <summary>
        /// Leaves obj untouched when the field is missing.
        /// </summary>
        static void SetIntVal<T>(ref T obj, string sName, int nVal)
        {
            var fd = GetField<T>(ref obj, sName);
            if (fd == null) return;
            fd.SetValue(obj, nVal);
        }
        #endregion
    }

    /// <summary>
    /// Saves and restores the game's NPC data nodes through a single XML file in the default path.
    /// m_keys maps each NPC ID to its index in m_lsData and must be rebuilt whenever m_lsData is
    /// replaced.
    /// </summary>
    public class clsNpcDataNodeMngr
    {
        private const string c_SglFile = "NpcDataAll.xml";
        readonly string m_sFileName = CommFunc.GetDefaultPath() + @"\" + c_SglFile;
        Dictionary<int, int> m_keys = new Dictionary<int, int>();

        List<NpcDataNode> m_lsData;

        /// <summary>
        /// Dictionary.Add throws on a duplicate m_iNpcID, so a list with repeated IDs stops the key
        /// build partway.
        /// </summary>
        void CreateKeys()
        {
            m_keys.Clear();
            int i = 0;
            foreach (var item in m_lsData)
            {
                m_keys.Add(item.m_iNpcID, i++);
            }
        }

        /// <summary>
        /// Runs only when no data is held; it then copies the game's current nodes into a new list.
        /// The list is new but holds the same node objects, so later game edits show up in Save.
        /// </summary>
        void Init()
        {
            if (HasInit()) return;

            m_lsData = new List<NpcDataNode>();
            foreach (var item in GetNpcDtList())
            {
                m_lsData.Add(item);
            }
            CreateKeys();
        }

        /// <summary>
        /// A null list and an empty list both count as not initialised, so an empty XML file falls
        /// back to the game's data.
        /// </summary>
        bool HasInit()
        {
            return m_lsData != null && m_lsData.Count != 0;
        }

        /// <summary>
        /// If the file gives no entries, the game's list is adopted and nothing is pushed back.
        /// Otherwise the loaded nodes replace the game's nodes by ID.
        /// </summary>
        public void Load()
        {
            m_lsData = CommFunc.XmlFileToObj<List<NpcDataNode>>(m_sFileName);
            if (!HasInit())
            {
                Init();
                return;
            }
            CreateKeys();
            // Keys must exist before Update, because Update finds each loaded node through
            // GetData.
            Update();
        }

        public void Save()
        {
            // Ensures there is something to write even when Load was never called, by taking the
            // game's list.
            Init();
            CommFunc.ObjToXmlFile<List<NpcDataNode>>(m_lsData, m_sFileName);
        }

        public void Delete()
        {
            try
            {
                File.Delete(m_sFileName);
            }
            catch { }
        }

        /// <summary>
        /// Reads the manager's private list by reflection and returns the game's own list object,
        /// not a copy; writes through it change the game directly.
        /// </summary>
        static List<NpcDataNode> GetNpcDtList()
        {
            var mngr = Heluo.Wulin.NpcDataManager.Singleton;
            Type ty = mngr.GetType();
            var fi = ty.GetField("m_NpcDataNodeList", BindingFlags.NonPublic | BindingFlags.Instance);

            var dt = (List<NpcDataNode>)fi.GetValue(mngr);
            return dt;
        }

        /// <summary>
        /// 转到到NPC数据
        /// </summary>
        void Update()
        {
            // Only NPCs present in both the game list and the loaded file are replaced; loaded IDs
            // unknown to the game are ignored. The character's _NpcDataNode is updated too, so
            // both references point at the same loaded node.
            var arData = GetNpcDtList();
            for (int i = 0; i < arData.Count; i++)
            {
                int iNpcId = arData[i].m_iNpcID;
                var data = GetData(iNpcId);
                if (data == null) continue;
                arData[i] = data;
                CharacterData cd = NPC.m_instance.GetCharacterData(iNpcId);
                if (cd != null)
                {
                    cd._NpcDataNode = data;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown ID, and also before any Load or Init, when m_keys is still
        /// empty.
        /// </summary>
        public NpcDataNode GetData(int nNpcID)
        {
            int i = 0;
            if (!m_keys.TryGetValue(nNpcID, out i))
                return null;
            return m_lsData[i];
        }

        /// <summary>
        /// 排序
        /// </summary>
        public static List<CharacterData> Sort()
        {
            // Copies NpcList so sorting does not reorder the game's list, but the character
            // objects themselves are shared.
            var lNpc = new List<CharacterData>();
            lNpc.AddRange(NPC.m_instance.NpcList.ToArray());
            // Zeroing both fields forces GetFullHP and GetFullSP to recompute from total
            // properties. Afterwards iCurHp and iCurSp on every NPC hold full values.
            foreach (CharacterData c in lNpc) c.iCurHp = c.iCurSp = 0;

            lNpc.Sort((x, y) =>
            {
                // Subtracting x from y sorts from high to low; for example, ranks 500 and 300 put
                // the 500 character first.
                return y.GetRank() - x.GetRank();
            });

            return lNpc;
        }
    }

    public static class CharacterDataEx
    {
        /// <summary>
        /// Characters of type None rank 0. Any other character ranks as full HP plus full SP, for
        /// example 1200 HP and 300 SP give 1500.
        /// </summary>
        public static int GetRank(this CharacterData characterData)
        {
            if (characterData.NpcType == eNPCType.None) return 0;
            int iVal = characterData.GetFullHP();
            iVal += characterData.GetFullSP();
            return iVal;
        }

        public static int GetFullHP(this CharacterData characterData)
        {
            if (characterData.NpcType == eNPCType.None) return 0;
            // iCurHp doubles as a cache: 0 means not yet computed, and the total HP is then
            // written into it and returned.
            if (characterData.iCurHp == 0)
                characterData.iCurHp = ((PropertyBase)characterData.GetTotalProperty()).Get(CharacterData.PropertyType.HP);
            return characterData.iCurHp;
        }

        public static int GetFullSP(this CharacterData characterData)
        {
            if (characterData.NpcType == eNPCType.None) return 0;
            // Same caching as GetFullHP, using iCurSp and the MP property.
            if (characterData.iCurSp == 0)
                characterData.iCurSp = ((PropertyBase)characterData.GetTotalProperty()).Get(CharacterData.PropertyType.MP);
            return characterData.iCurSp;
        }
    }

    public class clsNpcMapNodeMngr
    {
        bool m_bAllConditionOver;
        bool m_bSpecialOpen;

        public void ExportAll()
        {
            foreach (var item in Heluo.Wulin.MapIconManager.Singleton.m_MapNpcDataList)
            {
                int iID = item.m_iNpcID;
                string sName = NpcDataManager.Singleton.GetNpcName(iID);
            }
        }

        /// <summary>
        /// 修正 NPC显示
        /// </summary>
        public bool CheckNpcOpen(MapNpcDataNode mapNpcDataNode)
        {
            // Removes at most one show condition whose parameter equals that fixed string. The
            // node itself is changed, so the condition stays gone on later calls.
            for (int i = 0; i < mapNpcDataNode.m_ShowSCondition.Count; i++)
            {
                var c = mapNpcDataNode.m_ShowSCondition[i];
                if (c.m_Parameter.m_sVal == "220402004")
                {
                    mapNpcDataNode.m_ShowSCondition.Remove(c);
                    break;
                }
            }
            {
                // Both flags are reset on every call and describe only the node checked last.
                m_bAllConditionOver = false;
                m_bSpecialOpen = false;
                if (mapNpcDataNode.m_CloseSCondition.Count != 0)
                {
                    // Met close conditions hide the NPC. m_bAllConditionOver is set if any of them
                    // is not a countdown.
                    bool bOpenCloseCon = ConditionManager.CheckCondition(mapNpcDataNode.m_CloseSCondition, true);
                    if (bOpenCloseCon)
                    {
                        foreach (var item in mapNpcDataNode.m_CloseSCondition)
                        {
                            if (item._iType != ConditionKind.Countdown)
                                m_bAllConditionOver = true;
                        }
                        return false;
                    }
                    else if (mapNpcDataNode.m_ShowSCondition.Count != 0)
                    {
                        // Close conditions exist but are not met, so show conditions, if any,
                        // decide. With no show conditions, control falls through to return true.
                        bool bOpenShowCon = ConditionManager.CheckCondition(mapNpcDataNode.m_ShowSCondition, true);
                        m_bSpecialOpen = true;
                        return bOpenShowCon;
                    }
                }
                else if (mapNpcDataNode.m_ShowSCondition.Count != 0)
                {
                    // With no close conditions, the NPC shows only if its show conditions are met.
                    bool bOpenShowCon = ConditionManager.CheckCondition(mapNpcDataNode.m_ShowSCondition, true);
                    m_bSpecialOpen = true;
                    return bOpenShowCon;
                }
            }
            // Reached when neither list decides, so an NPC with no conditions is shown.
            return true;
        }
    }

    public class clsStoreMngr
    {
        /// <summary>
        /// Returns an empty string for an unknown NPC. Otherwise it writes one line per item such
        /// as "name (3) ", each ending in a newline.
        /// </summary>
        public static string GetAllItemText(int nNpcID)
        {
            CharacterData cData = NPC.m_instance.GetCharacterData(nNpcID);
            if (cData == null)
                return "";

            StringBuilder sb = new StringBuilder();
            foreach (var item in cData.Itemlist)
            {
                var iInf = Heluo.Wulin.ItemDataManager.Singleton.GetItemDataNode(item.m_iItemID);
                sb.AppendFormat("{0} ({1}) ", iInf.m_strItemName, item.m_iCount);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// 增加NPC物品到商店
        /// </summary>
        public bool AddNpcToStore(int nNpcID)
        {
            // Returns false only when the NPC does not exist; each owned item is appended to that
            // NPC's store node.
            CharacterData cData = NPC.m_instance.GetCharacterData(nNpcID);
            if (cData == null)
                return false;

            // The store node comes from a private method of the store manager, called with the NPC
            // ID.
            var data = (StoreDataNode)CommFunc.RunPriMethod(OrgMngr,
                 "ClickStoreDataNode", new object[] { nNpcID });

            foreach (NpcItem item in cData.Itemlist)
            {
                StoreItemNode store = new StoreItemNode();
                store.m_iItemID = item.m_iItemID;
                store.m_iBuyAmount = item.m_iCount;
                store.bAnd = true;
                Condition con = new Condition();
                con._iType = ConditionKind.ItemCount;
                // Each entry carries one ItemCount condition with default parameters, and bAnd is
                // set to true.
                store.m_ConditionList.Add(con);

                data.m_StoreItemNodeList.Add(store);
                var iInf = Heluo.Wulin.ItemDataManager.Singleton.GetItemDataNode(item.m_iItemID);
                // This changes the shared item definition, so the stack size of 1 applies to the
                // item everywhere, not just in this store.
                iInf.m_iItemStack = 1;
            }

            return true;
        }
        /// <summary>
        /// Captures the store manager singleton when this object is constructed.
        /// </summary>
        StoreDataManager OrgMngr = StoreDataManager.Singleton;
    }

    /// <summary>
    /// 对话
    /// </summary>
    public class clsTalkMngr
    {
        const string c_ExtraTalkTypeNode = "ExtraTalk";
        const int c_XuziyiID = 100134, c_PlayerID = 210001;

        /// <summary>
        /// Shows free text through the talk UI under a private talk group. It returns silently when
        /// the UI is missing or the player is not free.
        /// </summary>
        public static void ShowMsg(string sMsg)
        {
            UITalk uiTalk = Game.UI.Get<UITalk>();
            if (uiTalk == null) return;
            if (!GameParam.CheckPlayerFree(false))
                return;

            var mapTalk = CreateTalkTypeNode();
            var arNode = CreateTalkNodes(sMsg);
            // The group is reused, so its old nodes are cleared first; each call shows only the
            // new message.
            mapTalk.m_MapTalkNodeList.Clear();
            mapTalk.m_MapTalkNodeList.AddRange(arNode);

            uiTalk.SetTalkMsg(c_ExtraTalkTypeNode);
        }

        public static List<MapTalkTypeNode> GetMapTalkTypeNodeList()
        {
            return (List<MapTalkTypeNode>)CommFunc.GetPriField(Game.MapTalkData, "m_MapTalkTypeNodeList");
        }

        static MapTalkTypeNode CreateTalkTypeNode()
        {
            // Reuses the group if the talk data already has it. Otherwise it appends a new one to
            // the game's private list, so at most one group with this ID is added.
            var node = Game.MapTalkData.GetMapTalkTypeNode(c_ExtraTalkTypeNode);
            if (node != null) return node;
            node = new MapTalkTypeNode();
            node.m_strTalkGroupID = c_ExtraTalkTypeNode;
            var mapList = GetMapTalkTypeNodeList();
            mapList.Add(node);
            return node;
        }

        static MapTalkNode[] CreateTalkNodes(string sMsg)
        {
            List<MapTalkNode> lsNode = new List<MapTalkNode>();
            string[] arMsg = sMsg.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arMsg.Length; i++)
            {
                sb.Append(arMsg[i]); sb.AppendLine();
                // Closes a node after every fourth line and after the last line, so no trailing
                // lines are lost.
                if (i % 4 == 3 || i == arMsg.Length - 1)
                {
                    lsNode.Add(NewTalkNode(sb.ToString()));
                    sb.Length = 0;
                }
            }
            return lsNode.ToArray();
        }

        /// <summary>
        /// Every node uses the same speaker ID, a right-side image, action "stand01", and "0" for
        /// next quest and voice.
        /// </summary>
        static MapTalkNode NewTalkNode(string sMsg)
        {
            return new MapTalkNode()
                {
                    m_strManager = sMsg,
                    m_iNpcID = c_XuziyiID,
                    m_ImageDirection = MapTalkNode.eImageDirectionType.right,
                    m_strNextQuestID = "0",
                    m_strActionID = "stand01",
                    m_strNpcVoice = "0"
                };
        }
    }
}
