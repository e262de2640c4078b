// Stand-in for the game's UIs (Heluo.Wulin.UI), which can't be had here: each prints what it
// shows and keeps it readable.
using System;
using System.Collections.Generic;
using Heluo.Trinity;
using UnityEngine;

namespace Heluo.Wulin.UI
{
    public class Control : MonoBehaviour
    {
        public delegate void OnHoverDelegate(GameObject go, bool isOver);

        public event OnHoverDelegate OnHover, OnKeySelect;
        string m_strText = "";

        public string Text
        {
            get { return m_strText; }
            set { m_strText = value; Console.WriteLine("[" + gameObject.name + "] " + value); }
        }

        /// <summary>
        /// The cursor enters (true) or leaves (false) the control.
        /// </summary>
        public void Hover(bool isOver)
        {
            if (OnHover != null) OnHover(gameObject, isOver);
        }

        public void KeySelect(bool isOver)
        {
            if (OnKeySelect != null) OnKeySelect(gameObject, isOver);
        }
    }

    /// <summary>
    /// The skill that a slot shows: SkillData, or for a talent TalentID with no SkillData.
    /// </summary>
    public class PracticeDataNode : MonoBehaviour
    {
        public NpcSkill SkillData;
        public int TalentID;
    }

    /// <summary>
    /// A skill slot; its Name label is a child of the slot.
    /// </summary>
    public class WgGroupSkill : MonoBehaviour
    {
        public Control Name;
    }

    public class WgSkillInfoForm
    {
        Control m_LblCD = new GameObject("LblCD").AddComponent<Control>();
    }

    public class CtrlCharacter
    {
        CharacterData m_CurCaraData;

        public CtrlCharacter(CharacterData cd)
        {
            m_CurCaraData = cd;
        }

        public void UpdateCaracterData()
        {
            Console.WriteLine("{0} HP {1} / MP {2}", m_CurCaraData._NpcDataNode.m_strNpcName,
                m_CurCaraData.GetTotalProperty().Get(CharacterData.PropertyType.HP), m_CurCaraData.GetTotalProperty().Get(CharacterData.PropertyType.MP));
        }
    }

    /// <summary>
    /// The character screen: open while m_CtrlCharacter is set. Its skill slots are made once.
    /// </summary>
    public class UICharacter
    {
        const int c_iSlotCount = 6;
        public CtrlCharacter m_CtrlCharacter;
        public string m_strShow = "";
        CharacterData m_CharData;
        WgSkillInfoForm m_SkillInfoForm = new WgSkillInfoForm();
        List<WgGroupSkill> m_MartialList = CreateSlots("Martial");
        List<WgGroupSkill> m_NeigongList = CreateSlots("Neigong");
        List<WgGroupSkill> m_TalentlList = CreateSlots("Talent");

        static List<WgGroupSkill> CreateSlots(string sName)
        {
            List<WgGroupSkill> ls = new List<WgGroupSkill>();
            for (int i = 0; i < c_iSlotCount; i++)
            {
                GameObject go = new GameObject(sName + i);
                go.AddComponent<PracticeDataNode>();
                WgGroupSkill wg = go.AddComponent<WgGroupSkill>();
                GameObject goName = new GameObject("Name");
                goName.transform.parent = go.transform;
                wg.Name = goName.AddComponent<Control>();
                ls.Add(wg);
            }
            return ls;
        }

        public void Show(CharacterData cd)
        {
            m_CharData = cd;
            m_CtrlCharacter = new CtrlCharacter(cd);
            ResetTwoForm();
        }

        /// <summary>
        /// Binds the slots to the character's routines, neigong and talents, in list order.
        /// </summary>
        public void ResetTwoForm()
        {
            List<string> lsShow = new List<string>();
            for (int i = 0; i < c_iSlotCount; i++)
            {
                NpcRoutine r = i < m_CharData.RoutineList.Count ? m_CharData.RoutineList[i] : null;
                NpcNeigong n = i < m_CharData.NeigongList.Count ? m_CharData.NeigongList[i] : null;
                m_MartialList[i].GetComponent<PracticeDataNode>().SkillData = r;
                m_NeigongList[i].GetComponent<PracticeDataNode>().SkillData = n;
                m_TalentlList[i].GetComponent<PracticeDataNode>().TalentID = i < m_CharData.TalentList.Count ? m_CharData.TalentList[i] : 0;
                if (r != null) lsShow.Add(r.m_Routine.m_strRoutineName);
                if (n != null) lsShow.Add(n.m_Neigong.m_strNeigongName);
            }
            lsShow.Add("Talent " + string.Join(",", m_CharData.TalentList));
            m_strShow = string.Join(" ", lsShow);
            Console.WriteLine("[Character] " + m_strShow);
        }
    }

    public class UITalk
    {
        public string m_strShow = "";

        /// <summary>
        /// Shows a talk group, node by node.
        /// </summary>
        public void SetTalkMsg(string sTalkGroupID)
        {
            MapTalkTypeNode node = Game.MapTalkData.GetMapTalkTypeNode(sTalkGroupID);
            if (node == null) return;
            List<string> ls = node.m_MapTalkNodeList.ConvertAll(n => n.m_strManager);
            SetTalkData(string.Join("--\n", ls));
        }

        public void SetTalkData(string sTalk)
        {
            m_strShow = sTalk;
            Console.WriteLine("[Talk]\n" + sTalk);
        }
    }

    public class UIMapMessage
    {
        public string m_strMsg = "";

        public void SetMsg(string sMsg)
        {
            m_strMsg = sMsg;
            Console.WriteLine("[Message] " + sMsg);
        }
    }

    public class MouseEventCube : MonoBehaviour
    {
        public bool m_bQuestItem;

        /// <summary>
        /// Only quest items glow.
        /// </summary>
        public bool CheckItemShowEffect()
        {
            return m_bQuestItem;
        }
    }

    public class CtrlBackpack
    {
        /// <summary>
        /// Only members within the team limit may use items.
        /// </summary>
        public bool CheckMemberCanUse(int iMemberIdx)
        {
            return iMemberIdx < TeamStatus.c_iMaxMember;
        }
    }
}
