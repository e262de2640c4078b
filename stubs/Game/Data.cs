// Stand-in for the game's data classes (Heluo.Data, Heluo.Trinity), which can't be had here: plain
// records with the members that the add-on uses, filled by the host.
using System.Collections.Generic;
using Heluo.Wulin;

namespace Heluo.Data
{
    public class NpcDataNode
    {
        public int m_iNpcID;
        public string m_strNpcName = "";
        public string m_str3DModel = "";
    }

    public class NpcItem
    {
        public int m_iItemID;
        public int m_iCount;
    }

    public class PropertyBase
    {
        int[] m_aValue = new int[2];

        public int Get(CharacterData.PropertyType type)
        {
            return m_aValue[(int)type];
        }

        public void Set(CharacterData.PropertyType type, int iValue)
        {
            m_aValue[(int)type] = iValue;
        }
    }

    public enum ConditionKind
    {
        Quest,
        Priority,
        Countdown,
        ItemCount,
    }

    public class ConditionParameter
    {
        public string m_sVal = "";
    }

    public class Condition
    {
        public ConditionKind _iType;
        public ConditionParameter m_Parameter = new ConditionParameter();
    }

    public class MapNpcDataNode
    {
        public int m_iNpcID;
        public List<Condition> m_ShowSCondition = new List<Condition>();
        public List<Condition> m_CloseSCondition = new List<Condition>();
    }
}

namespace Heluo.Trinity
{
    using Heluo.Data;

    public class StoreItemNode
    {
        public int m_iItemID;
        public int m_iBuyAmount;
        public bool bAnd;
        public List<Condition> m_ConditionList = new List<Condition>();
    }

    public class StoreDataNode
    {
        public int m_iStoreID;
        public List<StoreItemNode> m_StoreItemNodeList = new List<StoreItemNode>();
    }

    public class StoreDataManager
    {
        public static StoreDataManager Singleton = new StoreDataManager();
        public List<StoreDataNode> m_StoreDataNodeList = new List<StoreDataNode>();

        StoreDataNode ClickStoreDataNode(int iStoreID)
        {
            return m_StoreDataNodeList.Find(node => node.m_iStoreID == iStoreID);
        }
    }

    public class MapTalkNode
    {
        public enum eImageDirectionType { left, right }

        public string m_strManager = "";
        public int m_iNpcID;
        public eImageDirectionType m_ImageDirection;
        public string m_strNextQuestID = "";
        public string m_strActionID = "";
        public string m_strNpcVoice = "";
    }

    public class MapTalkTypeNode
    {
        public string m_strTalkGroupID = "";
        public List<MapTalkNode> m_MapTalkNodeList = new List<MapTalkNode>();
    }
}
