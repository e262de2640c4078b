// Stand-in for the game's world classes (Heluo.Wulin), which can't be had here: its managers are
// plain collections that the host fills, with only the members that the add-on uses.
using System;
using System.Collections.Generic;
using Heluo.Data;
using Heluo.Trinity;
using Heluo.Wulin.UI;
using UnityEngine;

namespace Heluo.Wulin
{
    public class Game
    {
        public static UIManager UI = new UIManager();
        public static MapIDManager MapID = new MapIDManager();
        public static MapTalkManager MapTalkData = new MapTalkManager(new List<MapTalkTypeNode>());
        public static StringTable StringTable = new StringTable();
        public static AssetBundle g_ModelBundle = new AssetBundle();

        /// <summary>
        /// Goes through the game's loading step, then loads the scene.
        /// </summary>
        public static void LoadScene(string sName)
        {
            Console.WriteLine("Loading...");
            Application.LoadLevel(sName);
        }
    }

    /// <summary>
    /// The game's UIs, created at load; Get gives the one of that type.
    /// </summary>
    public class UIManager
    {
        public List<object> m_UIList = new List<object>();

        public T Get<T>() where T : class
        {
            return m_UIList.Find(ui => ui is T) as T;
        }
    }

    public static class GameGlobal
    {
        public static bool m_bBigMapMode, m_bHouseInside, m_bBattle, m_bCanJumpMovie, m_bAffterMode;
        public static Vector3 m_TransferPos;
        public static float m_fDir;
        public static int m_iBattleDifficulty;
        public static float m_fSoundValue = 1f;
        public static string m_strMainPlayer = "";
    }

    public static class GameParam
    {
        /// <summary>
        /// Set while a cut scene or a menu holds the player.
        /// </summary>
        public static bool m_bPlayerBusy;

        public static bool CheckPlayerFree(bool bShowTip)
        {
            bool bFree = PlayerController.m_Instance != null && !m_bPlayerBusy;
            if (!bFree && bShowTip) Console.WriteLine("Player busy");
            return bFree;
        }
    }

    public enum eNPCType
    {
        None,
        Self,
        Npc,
        Monster,
    }

    public class NpcSkill
    {
        public enum SkillType { Ability, Neigong }

        public SkillType m_SkillType;
    }

    public class RoutineNewDataNode
    {
        public int m_iRoutineID;
        public string m_strRoutineName = "";
        public int m_iCD, m_iTargetArea, m_iAOE, m_iRange;
        public bool m_bNeedToSelectTarget;
    }

    public class NeigongNewDataNode
    {
        public int m_iNeigongID;
        public string m_strNeigongName = "";
        public int m_iAddHP, m_iAddMP;
    }

    public class NpcRoutine : NpcSkill
    {
        public RoutineNewDataNode m_Routine;

        public NpcRoutine(RoutineNewDataNode routine)
        {
            m_SkillType = SkillType.Ability;
            m_Routine = routine;
        }
    }

    public class NpcNeigong : NpcSkill
    {
        public NeigongNewDataNode m_Neigong;
        public int iLevel = 1;
        public bool bUse;

        public NpcNeigong(NeigongNewDataNode neigong)
        {
            m_SkillType = SkillType.Neigong;
            m_Neigong = neigong;
        }
    }

    public class CharacterData
    {
        public enum PropertyType { HP, MP }

        public int iNpcID;
        public eNPCType NpcType;
        public int iCurHp, iCurSp;
        public NpcDataNode _NpcDataNode;
        public PropertyBase m_BaseProperty = new PropertyBase();
        PropertyBase m_TotalProperty = new PropertyBase();
        public List<int> TalentList = new List<int>();
        public List<NpcRoutine> RoutineList = new List<NpcRoutine>();
        public List<NpcNeigong> NeigongList = new List<NpcNeigong>();
        public List<NpcItem> Itemlist = new List<NpcItem>();

        /// <summary>
        /// The talent's ID if the character has it, else 0.
        /// </summary>
        public int GetTalent(int iTalentID)
        {
            return TalentList.Contains(iTalentID) ? iTalentID : 0;
        }

        public void AddTalent(int iTalentID)
        {
            if (!TalentList.Contains(iTalentID)) TalentList.Add(iTalentID);
        }

        public NpcRoutine GetRoutineData(int iRoutineID)
        {
            return RoutineList.Find(r => r.m_Routine.m_iRoutineID == iRoutineID);
        }

        public NpcNeigong GetNeigongData(int iNeigongID)
        {
            return NeigongList.Find(n => n.m_Neigong.m_iNeigongID == iNeigongID);
        }

        public NpcNeigong GetNowUseNeigong()
        {
            return NeigongList.Find(n => n.bUse);
        }

        /// <summary>
        /// Totals: the base values plus what each neigong adds per level.
        /// </summary>
        public void setTotalProperty()
        {
            int iHP = m_BaseProperty.Get(PropertyType.HP), iMP = m_BaseProperty.Get(PropertyType.MP);
            foreach (NpcNeigong n in NeigongList)
            {
                iHP += n.m_Neigong.m_iAddHP * n.iLevel;
                iMP += n.m_Neigong.m_iAddMP * n.iLevel;
            }
            m_TotalProperty.Set(PropertyType.HP, iHP);
            m_TotalProperty.Set(PropertyType.MP, iMP);
        }

        public PropertyBase GetTotalProperty()
        {
            return m_TotalProperty;
        }
    }

    public class NPC
    {
        public static NPC m_instance = new NPC();
        public List<CharacterData> NpcList = new List<CharacterData>();

        public CharacterData GetCharacterData(int iNpcID)
        {
            return NpcList.Find(cd => cd.iNpcID == iNpcID);
        }
    }

    public class TeamStatus
    {
        public static TeamStatus m_Instance = new TeamStatus();
        public const int c_iMaxMember = 6;
        List<CharacterData> m_TeamMemberList = new List<CharacterData>();

        public bool CheckTeamMember(int iNpcID)
        {
            return m_TeamMemberList.Exists(cd => cd.iNpcID == iNpcID);
        }

        /// <summary>
        /// True while the team has room for one more.
        /// </summary>
        public bool CheckTeamMemberAmount()
        {
            return m_TeamMemberList.Count < c_iMaxMember;
        }

        public bool AddTeamMember(int iNpcID)
        {
            CharacterData cd = NPC.m_instance.GetCharacterData(iNpcID);
            if (cd == null || CheckTeamMember(iNpcID) || !CheckTeamMemberAmount()) return false;
            m_TeamMemberList.Add(cd);
            return true;
        }
    }

    public class NpcDataManager
    {
        public static NpcDataManager Singleton = new NpcDataManager(new List<NpcDataNode>());
        List<NpcDataNode> m_NpcDataNodeList;

        public NpcDataManager(List<NpcDataNode> lsNode)
        {
            m_NpcDataNodeList = lsNode;
        }

        public string GetNpcName(int iNpcID)
        {
            NpcDataNode node = m_NpcDataNodeList.Find(n => n.m_iNpcID == iNpcID);
            return node == null ? "" : node.m_strNpcName;
        }
    }

    public class ItemDataNode
    {
        public int m_iItemID;
        public string m_strItemName = "";
        public int m_iItemStack = 99;
    }

    public class ItemDataManager
    {
        public static ItemDataManager Singleton = new ItemDataManager();
        public List<ItemDataNode> m_ItemDataNodeList = new List<ItemDataNode>();

        public ItemDataNode GetItemDataNode(int iItemID)
        {
            return m_ItemDataNodeList.Find(n => n.m_iItemID == iItemID);
        }
    }

    public class MapIDNode
    {
        public string m_strMapID = "";
        public string m_strMapName = "";
        public List<Condition> m_OpenCdn = new List<Condition>();
        public List<Condition> m_CloseCdn = new List<Condition>();
        public Vector3 Pos;
        public float AngleY;
    }

    public class MapIDManager
    {
        public List<MapIDNode> m_MapIDNodeList = new List<MapIDNode>();

        public MapIDNode GetMapIDNode(string sMapID)
        {
            return m_MapIDNodeList.Find(n => n.m_strMapID == sMapID);
        }
    }

    public class MapTalkManager
    {
        List<MapTalkTypeNode> m_MapTalkTypeNodeList;

        public MapTalkManager(List<MapTalkTypeNode> lsNode)
        {
            m_MapTalkTypeNodeList = lsNode;
        }

        public MapTalkTypeNode GetMapTalkTypeNode(string sTalkGroupID)
        {
            return m_MapTalkTypeNodeList.Find(n => n.m_strTalkGroupID == sTalkGroupID);
        }
    }

    public class StringTable
    {
        public Dictionary<int, string> m_StringList = new Dictionary<int, string>();

        public string GetString(int iID)
        {
            string s;
            return m_StringList.TryGetValue(iID, out s) ? s : "";
        }
    }

    public class QuestNode
    {
        public string m_strQuestID = "";
        public string m_strQuestName = "";
        public string m_strGetManager = "";
        public List<Condition> m_QuestOpenNodeList = new List<Condition>();
    }

    public class QuestDataManager
    {
        public static QuestDataManager Singleton = new QuestDataManager();
        public Dictionary<string, QuestNode> m_BigMapQuestList = new Dictionary<string, QuestNode>();
        public List<string> m_RomurQuestList = new List<string>();
    }

    public class MissionStatus
    {
        public static MissionStatus m_instance = new MissionStatus();
        /// <summary>
        /// Finished quests and flags: a condition is met when its parameter is here.
        /// </summary>
        public List<string> m_FinishQuestList = new List<string>();
        public List<string> m_CollectionQuestList = new List<string>();
        public string m_strRomurQuestID = "";
        static Random s_Rand = new Random();

        public bool CheckCollectionQuest(string sQuestID)
        {
            return m_CollectionQuestList.Contains(sQuestID);
        }

        public bool CheckPriority(List<Condition> lsCondition)
        {
            return lsCondition.Exists(c => c._iType == ConditionKind.Priority);
        }

        public void RandomRomurQuest()
        {
            List<string> ls = QuestDataManager.Singleton.m_RomurQuestList;
            if (ls.Count != 0) m_strRomurQuestID = ls[s_Rand.Next(ls.Count)];
        }
    }

    public static class ConditionManager
    {
        /// <summary>
        /// All conditions met when bAnd, else any of them.
        /// </summary>
        public static bool CheckCondition(List<Condition> lsCondition, bool bAnd)
        {
            foreach (Condition c in lsCondition)
            {
                bool bMet = MissionStatus.m_instance.m_FinishQuestList.Contains(c.m_Parameter.m_sVal);
                if (bMet != bAnd) return bMet;
            }
            return bAnd;
        }
    }

    public class MapIconManager
    {
        public static MapIconManager Singleton = new MapIconManager();
        public List<MapNpcDataNode> m_MapNpcDataList = new List<MapNpcDataNode>();
    }

    public class YoungHeroTime
    {
        public static YoungHeroTime m_instance;
        public int m_iRound;

        public void AddRound(int iRound)
        {
            m_iRound += iRound;
        }
    }

    public static class NpcRandomEvent
    {
        public static int m_iEventCount;

        /// <summary>
        /// Each NPC outside the team does something this round.
        /// </summary>
        public static void SetNpcListDoSomething()
        {
            foreach (CharacterData cd in NPC.m_instance.NpcList)
            {
                if (!TeamStatus.m_Instance.CheckTeamMember(cd.iNpcID)) m_iEventCount++;
            }
        }
    }

    public class BigMapNode : MonoBehaviour
    {
        public List<Condition> m_OpenCdn = new List<Condition>();

        void Start()
        {
            gameObject.SetActive(ConditionManager.CheckCondition(m_OpenCdn, true));
        }
    }

    public class PlayerFSM
    {
        Transform m_Transform;
        Vector3 m_DestPosition;
        public bool m_bMoving;
        public float m_fSpeed;

        public PlayerFSM(Transform transform)
        {
            m_Transform = transform;
            m_DestPosition = transform.position;
        }

        public void SetSpeed(float fSpeed, float fTurnTime)
        {
            m_fSpeed = fSpeed;
        }

        /// <summary>
        /// A click on the ground: the player walks there.
        /// </summary>
        public void MoveTo(Vector3 pos)
        {
            m_DestPosition = pos;
            m_bMoving = true;
        }

        public void StopMove()
        {
            m_bMoving = false;
        }

        public void ReSetMoveDate()
        {
            m_DestPosition = m_Transform.position;
        }
    }

    public class PlayerController : MonoBehaviour
    {
        public static PlayerController m_Instance;
        PlayerFSM m_PlayerFSM;
        public string m_strModelName = "";

        void Awake()
        {
            m_PlayerFSM = new PlayerFSM(transform);
        }

        public void Init()
        {
            m_Instance = this;
        }

        public void ReSetMoveDate()
        {
            m_PlayerFSM.ReSetMoveDate();
        }
    }

    public class NpcCollider : MonoBehaviour
    {
        public string m_strModelName = "";
    }

    public class PortalEffect : MonoBehaviour
    {
        Transform Player;
    }

    public class MeleeWeaponTrail : MonoBehaviour
    {
        public bool Emit = true;
    }

    public class OrbitCam : MonoBehaviour
    {
        public float Distance, MaxDistance, Rotation, MinRotation, MaxRotation, Tilt, MinTilt, MaxTilt;
    }
}
