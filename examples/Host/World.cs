// The host example's game world: what the game sets up at load, built in the stand-ins. The tests
// build the same world.
using System.Collections.Generic;
using Heluo.Data;
using Heluo.Trinity;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;

namespace XiakeEx.Host
{
    /// <summary>
    /// Apart from s_MainWnd, all state lives in the game's static singletons, and Build replaces or
    /// resets each one it uses, so building again starts from scratch.
    /// </summary>
    public static class World
    {
        /// <summary>
        /// The talker's ID is also its store ID, its map marker's NPC ID and the NPC of its talk
        /// line; the leader is the first team member.
        /// </summary>
        public const int c_LeaderID = 210001, c_TalkNpcID = 100134, c_WolfID = 300001;
        /// <summary>
        /// The object carrying MainWnd: null until Start, and the target of the Quit command.
        /// </summary>
        public static GameObject s_MainWnd;

        /// <summary>
        /// A new world, the add-on added to it and started, the first scene loaded and a frame run.
        /// </summary>
        public static void Start(string sDefaultPath)
        {
            Build(sDefaultPath);
            s_MainWnd = new GameObject("XiakeEx");
            s_MainWnd.AddComponent<MainWnd>();
            // Start is sent by hand before the level load, so the settings MainWnd loads there
            // exist when its OnLevelWasLoaded updates the speed.
            s_MainWnd.SendMessage("Start");
            // This is the ID AddMap gives map 1000: 1000 / 100 = 10 and 1000 % 100 = 0 make
            // "M0010_00", the map named 杭州.
            Application.LoadLevel("M0010_00");
            Frame();
        }

        public static void Frame()
        {
            // A copy is walked, so an Update that adds objects to the scene does not change the
            // collection during the loop.
            foreach (GameObject go in GameObject.s_Scene.ToArray())
            {
                // Inactive objects, and those under an inactive parent, get no Update.
                if (go.activeInHierarchy) go.SendMessage("Update");
            }
        }

        /// <summary>
        /// Order matters here. NPC.m_instance is made new before AddNpc fills it, totals are set
        /// after the skills are added, and team members join after their NPCs exist, because
        /// AddTeamMember looks them up.
        /// </summary>
        public static void Build(string sDefaultPath)
        {
            CommFunc.SetDefaultPath(sDefaultPath);
            GameObject.s_Scene.Clear();
            Application.loadedLevelName = "";
            Time.timeScale = 1f;
            GameGlobal.m_bBigMapMode = GameGlobal.m_bHouseInside = GameGlobal.m_bBattle = GameGlobal.m_bAffterMode = GameGlobal.m_bCanJumpMovie = false;
            GameGlobal.m_iBattleDifficulty = 0;
            GameGlobal.m_TransferPos = new Vector3();
            GameGlobal.m_fDir = 0;
            GameGlobal.m_fSoundValue = 0.8f;
            GameGlobal.m_strMainPlayer = "pc1";
            GameParam.m_bPlayerBusy = false;

            NPC.m_instance = new NPC();
            TeamStatus.m_Instance = new TeamStatus();
            ItemDataManager.Singleton = new ItemDataManager();
            StoreDataManager.Singleton = new StoreDataManager();
            MissionStatus.m_instance = new MissionStatus();
            QuestDataManager.Singleton = new QuestDataManager();
            MapIconManager.Singleton = new MapIconManager();
            YoungHeroTime.m_instance = new YoungHeroTime();
            NpcRandomEvent.m_iEventCount = 0;
            UnitControl.m_UnitList = new List<UnitTB>();
            UnitControl.selectedUnit = null;
            UINGUI.instance = null;
            BattleControl.instance = null;

            // NPCs: the team of three, a talker with a store, two monsters and a passer-by.
            List<NpcDataNode> lsNode = new List<NpcDataNode>();
            // The manager keeps this list itself, so it later finds the nodes that AddNpc adds
            // below.
            NpcDataManager.Singleton = new NpcDataManager(lsNode);
            CharacterData leader = AddNpc(lsNode, c_LeaderID, "杜天衡", "pc1", eNPCType.Self, 1200, 800);
            CharacterData qing = AddNpc(lsNode, 210002, "上官晴", "pc2", eNPCType.Npc, 900, 1000);
            AddNpc(lsNode, 210003, "杜劍泉", "pc4", eNPCType.Npc, 1500, 300);
            CharacterData talker = AddNpc(lsNode, c_TalkNpcID, "徐子怡", "npc7", eNPCType.Npc, 500, 500);
            AddNpc(lsNode, c_WolfID, "狼王", "wolf", eNPCType.Monster, 3000, 0);
            AddNpc(lsNode, 300002, "山賊", "bandit", eNPCType.Monster, 2000, 200);
            AddNpc(lsNode, 400001, "路人", "man", eNPCType.None, 100, 0);

            leader.TalentList.AddRange(new int[] { 11, 12 });
            leader.RoutineList.Add(new NpcRoutine(new RoutineNewDataNode { m_iRoutineID = 101, m_strRoutineName = "太極劍", m_iCD = 2, m_iRange = 3, m_bNeedToSelectTarget = true }));
            leader.RoutineList.Add(new NpcRoutine(new RoutineNewDataNode { m_iRoutineID = 102, m_strRoutineName = "降龍掌", m_iCD = 3, m_iRange = 2, m_iTargetArea = 1 }));
            leader.NeigongList.Add(new NpcNeigong(new NeigongNewDataNode { m_iNeigongID = 201, m_strNeigongName = "九陽功", m_iAddHP = 100, m_iAddMP = 50 }) { bUse = true });
            leader.NeigongList.Add(new NpcNeigong(new NeigongNewDataNode { m_iNeigongID = 202, m_strNeigongName = "易筋經", m_iAddHP = 200 }));
            qing.TalentList.Add(13);
            qing.NeigongList.Add(new NpcNeigong(new NeigongNewDataNode { m_iNeigongID = 203, m_strNeigongName = "玉女心經", m_iAddMP = 100 }) { bUse = true });
            // Totals add every neigong in the list at its level, whether in use or not. The leader
            // has 1200 + 100 + 200 = 1500 HP and 800 + 50 = 850 MP; 210002 has 900 HP and 1000 +
            // 100 = 1100 MP.
            foreach (CharacterData cd in NPC.m_instance.NpcList) cd.setTotalProperty();
            // All three joins succeed: each NPC exists, none repeats and the limit is six. The
            // team's order is leader, 210002, 210003.
            foreach (int iID in new int[] { c_LeaderID, 210002, 210003 }) TeamStatus.m_Instance.AddTeamMember(iID);

            // Items and the talker's store.
            ItemDataManager.Singleton.m_ItemDataNodeList.Add(new ItemDataNode { m_iItemID = 1, m_strItemName = "金創藥" });
            ItemDataManager.Singleton.m_ItemDataNodeList.Add(new ItemDataNode { m_iItemID = 2, m_strItemName = "鐵劍" });
            talker.Itemlist.Add(new NpcItem { m_iItemID = 1, m_iCount = 5 });
            talker.Itemlist.Add(new NpcItem { m_iItemID = 2, m_iCount = 1 });
            // The store is found by the talker's ID and lists no store items.
            StoreDataManager.Singleton.m_StoreDataNodeList.Add(new StoreDataNode { m_iStoreID = c_TalkNpcID });

            // Finished quests, the maps, the big-map quests and the talker's place on the map.
            MissionStatus.m_instance.m_FinishQuestList.Add("Q001");
            Game.MapID = new MapIDManager();
            // Map 1 gets the ID "M0000_01" and map 1234 gets "M0012_34", which the lookup below
            // finds.
            AddMap(1, "大地圖", null);
            AddMap(1000, "杭州", null);
            AddMap(1234, "洛陽", null).Pos = new Vector3(10, 0, 20);
            Game.MapID.GetMapIDNode("M0012_34").AngleY = 90;
            AddMap(2000, "少林寺", "Q002");
            // Only BQ01 carries a Priority condition; BQ04 also goes on the collection list below.
            AddQuest("BQ01", "武林大會", ConditionKind.Priority, "Q001");
            AddQuest("BQ02", "山寨風雲", ConditionKind.Quest, "Q001");
            AddQuest("BQ03", "少林論武", ConditionKind.Quest, "Q002");
            AddQuest("BQ04", "西湖夜話", ConditionKind.Quest, "Q001");
            MissionStatus.m_instance.m_CollectionQuestList.Add("BQ04");
            QuestDataManager.Singleton.m_RomurQuestList.AddRange(new string[] { "RQ01", "RQ02" });
            MapNpcDataNode mapNpc = new MapNpcDataNode { m_iNpcID = c_TalkNpcID };
            // Of these two values, only Q001 is finished. CheckCondition therefore gives false
            // when all must hold, because the first condition already fails, and true when any
            // may, because the loop reaches Q001.
            mapNpc.m_ShowSCondition.Add(Cdn(ConditionKind.Quest, "220402004"));
            mapNpc.m_ShowSCondition.Add(Cdn(ConditionKind.Quest, "Q001"));
            MapIconManager.Singleton.m_MapNpcDataList.Add(mapNpc);

            // Talk groups and the string table's skill-area texts.
            MapTalkTypeNode talk = new MapTalkTypeNode { m_strTalkGroupID = "T0001" };
            talk.m_MapTalkNodeList.Add(new MapTalkNode { m_strManager = "徐子怡：少俠請留步。", m_iNpcID = c_TalkNpcID });
            Game.MapTalkData = new MapTalkManager(new List<MapTalkTypeNode> { talk });
            Game.StringTable = new StringTable();
            string[] aArea = { "距離{0} 的 單體{1}", "距離{0}<br>範圍{1}{2}", "自身範圍{0}{1}", "直線{0}{1}", "扇形{0}{1}", "十字{0}{1}" };
            // The six texts take IDs 263035 to 263040 in array order; their {0}, {1} and {2} are
            // format places filled by whoever reads them.
            for (int i = 0; i < aArea.Length; i++) Game.StringTable.m_StringList[263035 + i] = aArea[i];

            // The model bundle: one model for each team member.
            Game.g_ModelBundle = new AssetBundle();
            // Only team models go in the bundle, each named "<model>_ModelPrefab" with a collider
            // and a weapon trail; the monsters and the passer-by get none.
            foreach (string sModel in new string[] { "pc1", "pc2", "pc4" })
            {
                GameObject model = new GameObject(sModel + "_ModelPrefab");
                model.AddComponent<NpcCollider>();
                model.AddComponent<MeleeWeaponTrail>();
                Game.g_ModelBundle.Add(model);
            }

            // The player, a portal, the main camera and the game's UIs.
            PlayerController.m_Instance = null;
            GameObject player = new GameObject("pc1");
            player.tag = "Player";
            player.AddComponent<PlayerController>();
            player.SendMessage("Awake");
            player.SendMessage("Init");
            new GameObject("Portal").AddComponent<PortalEffect>();
            GameObject cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            GameObject orbit = new GameObject("Orbit");
            orbit.transform.parent = cam.transform;
            OrbitCam orbitCam = orbit.AddComponent<OrbitCam>();
            orbitCam.Distance = 10;
            orbitCam.MaxDistance = 20;
            orbitCam.MinRotation = orbitCam.MinTilt = -45;
            orbitCam.MaxRotation = orbitCam.MaxTilt = 45;
            Game.UI = new UIManager();
            // Get<T> returns the first UI of a type, so each type is added once.
            Game.UI.m_UIList.AddRange(new object[] { new UITalk(), new UIMapMessage(), new UICharacter() });
        }

        /// <summary>
        /// A battle of the team (faction 0) against the monsters (faction 1), in unit placement.
        /// </summary>
        public static void EnterBattle()
        {
            GameGlobal.m_bBattle = true;
            GameControlTB.m_bUnitPlacement = true;
            GameControlTB.battleEnded = false;
            GameControlTB.m_iBattleResult = -1;
            GameControlTB.playerFactionExisted = true;
            GameControlTB.turnFactionID = 0;
            // The list is new, so a second Battle command does not add the units twice.
            UnitControl.m_UnitList = new List<UnitTB>();
            BattleControl.instance = new BattleControl();
            UINGUI.instance = new UINGUI();
            foreach (CharacterData cd in NPC.m_instance.NpcList)
            {
                bool bTeam = TeamStatus.m_Instance.CheckTeamMember(cd.iNpcID);
                // Team members and monsters fight; the talker and the passer-by are skipped.
                if (!bTeam && cd.NpcType != eNPCType.Monster) continue;
                NpcNeigong n = cd.GetNowUseNeigong();
                int iHP = cd.GetTotalProperty().Get(CharacterData.PropertyType.HP);
                // Each unit's ID is its index: leader 0, 210002 1, 210003 2, wolf 3 and bandit 4,
                // the last two in faction 1. HP starts full, 1500 for the leader. A unit with no
                // neigong in use, such as 210003, gets null and level 0.
                UnitControl.m_UnitList.Add(new UnitTB
                {
                    iUnitID = UnitControl.m_UnitList.Count, factionID = bTeam ? 0 : 1, characterData = cd, fullHP = iHP, HP = iHP,
                    unitNeigong = n == null ? null : n.m_Neigong, iNeigongLv = n == null ? 0 : n.iLevel
                });
                if (bTeam) BattleControl.instance.m_teamExploitsList.Add(new BattleExploits { iNpcID = cd.iNpcID });
            }
            // The leader, first in NpcList, is selected; with no units this index throws.
            UnitControl.selectedUnit = UnitControl.m_UnitList[0];
        }

        /// <summary>
        /// A skill slot of the character screen (Martial, Neigong or Talent) hovered or left; the
        /// screen is opened on the team leader if it is closed.
        /// </summary>
        public static void Hover(string sList, int nIdx, bool isOver)
        {
            UICharacter ui = Game.UI.Get<UICharacter>();
            // The screen opens on the first team member, the leader, only if no character is shown
            // yet.
            if (ui.m_CtrlCharacter == null) ui.Show(GameEngine.GetTeamList()[0]);
            // "Martial" gives m_MartialList, "Neigong" gives m_NeigongList and "Talent" gives
            // m_TalentlList, matching the screen's field names; any other list name finds no
            // field.
            string sField = "m_" + sList + (sList == "Talent" ? "lList" : "List");
            List<WgGroupSkill> ls = (List<WgGroupSkill>)CommFunc.GetPriField(ui, sField);
            // The index must be below the screen's six slots; Hover raises the label's OnHover
            // event with the given direction.
            ls[nIdx].Name.Hover(isOver);
        }

        static CharacterData AddNpc(List<NpcDataNode> lsNode, int iID, string sName, string sModel, eNPCType type, int iHP, int iMP)
        {
            // The same node goes into the NPC data list and onto the character, so both give the
            // same name.
            NpcDataNode node = new NpcDataNode { m_iNpcID = iID, m_strNpcName = sName, m_str3DModel = sModel };
            lsNode.Add(node);
            CharacterData cd = new CharacterData { iNpcID = iID, NpcType = type, _NpcDataNode = node };
            // Only base values are set here; totals stay zero until setTotalProperty runs.
            cd.m_BaseProperty.Set(CharacterData.PropertyType.HP, iHP);
            cd.m_BaseProperty.Set(CharacterData.PropertyType.MP, iMP);
            NPC.m_instance.NpcList.Add(cd);
            return cd;
        }

        static MapIDNode AddMap(int iMapID, string sName, string sOpenQuest)
        {
            // For example, 1234 / 100 = 12 and 1234 % 100 = 34 give "M0012_34".
            MapIDNode node = new MapIDNode { m_strMapID = string.Format("M{0:0000}_{1:00}", iMapID / 100, iMapID % 100), m_strMapName = sName };
            // A map with no open quest gets no conditions, which CheckCondition treats as met when
            // all must hold.
            if (sOpenQuest != null) node.m_OpenCdn.Add(Cdn(ConditionKind.Quest, sOpenQuest));
            Game.MapID.m_MapIDNodeList.Add(node);
            return node;
        }

        static void AddQuest(string sID, string sName, ConditionKind kind, string sOpenQuest)
        {
            QuestNode qn = new QuestNode { m_strQuestID = sID, m_strQuestName = sName, m_strGetManager = sName + "：事件開始。" };
            qn.m_QuestOpenNodeList.Add(Cdn(kind, sOpenQuest));
            // Quest IDs key a dictionary, so adding the same ID twice throws.
            QuestDataManager.Singleton.m_BigMapQuestList.Add(sID, qn);
        }

        static Condition Cdn(ConditionKind kind, string sVal)
        {
            return new Condition { _iType = kind, m_Parameter = new ConditionParameter { m_sVal = sVal } };
        }
    }
}
