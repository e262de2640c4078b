using System;
using System.IO;
using System.Reflection;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using XiakeEx.Host;
using Xunit;

// The game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XiakeEx.Tests
{
    /// <summary>
    /// Each test starts in a new world with the add-on started in it, as the host example does.
    /// </summary>
    public abstract class HostTest
    {
        protected static readonly string s_Path = AppContext.BaseDirectory;
        protected static readonly string s_NpcFile = s_Path + @"\NpcDataAll.xml";

        protected HostTest()
        {
            CommFunc.SetDefaultPath(s_Path);
            File.Delete(s_Path + "config.ini");
            File.Delete(s_NpcFile);
            Restart();
        }

        /// <summary>
        /// The add-on's static state as at load, then World.Start.
        /// </summary>
        protected static void Restart()
        {
            foreach (FieldInfo fi in typeof(GameEngine).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                fi.SetValue(null, fi.FieldType.IsValueType || fi.FieldType.IsGenericType ? Activator.CreateInstance(fi.FieldType) : null);
            }
            MainWnd.s_CfgParam = new CfgParam();
            World.Start(s_Path);
        }

        protected static CfgParam Cfg { get { return MainWnd.s_CfgParam; } }
        protected static string Msg { get { return Game.UI.Get<UIMapMessage>().m_strMsg; } }
        protected static string Talk { get { return Game.UI.Get<UITalk>().m_strShow; } }
        protected static PlayerFSM Fsm { get { return GameEngine.GetPlayerFSM(); } }
        protected static GameObject Player { get { return GameObject.FindWithTag("Player"); } }

        protected static CharacterData Npc(int nNpcID)
        {
            return NPC.m_instance.GetCharacterData(nNpcID);
        }

        protected static Control LblCD()
        {
            object form = CommFunc.GetPriField(Game.UI.Get<UICharacter>(), "m_SkillInfoForm");
            return (Control)CommFunc.GetPriField(form, "m_LblCD");
        }
    }
}
