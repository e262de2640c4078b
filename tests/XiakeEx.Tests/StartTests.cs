/*
 * Tests for start-up, the settings store, walking and battle speed, and the patch and replacement
 * hooks, run against the in-process game host from HostTest. Each test writes settings through
 * CommFunc.SetINI or the Cfg properties, drives a game entry point such as a scene load, a frame,
 * a battle step or application quit, and then asserts on the GameGlobal statics, Fsm,
 * Time.timeScale or the INI values. Cfg, the GameGlobal statics and the INI store are shared
 * state, so each test sets every value it reads before asserting.
 */
using System;
using System.Reflection;
using Heluo.Wulin;
using UnityEngine;
using XiakeEx.Host;
using Xunit;

namespace XiakeEx.Tests
{
    /// <summary>
    /// Jobs 1-5: start, settings, walking and battle speed, patches.
    /// </summary>
    public class StartTests : HostTest
    {
        [Fact]
        public void Start_LoadsSettingsSceneLoadHooksAndSetsSpeedFramesSetTimeQuitSaves()
        {
            // INI values are written before Restart so that the start-up load reads them;
            // BattleDiff and JumpMovie show up at once in the GameGlobal fields checked below.
            CommFunc.SetINI("BattleDiff", 3);
            CommFunc.SetINI("JumpMovie", true);
            CommFunc.SetINI("SpeedCtrl", true);
            CommFunc.SetINI("AppendSkillAera", true);
            CommFunc.SetINI("MyRndSpeed", 4);
            Restart();
            Assert.Equal(3, GameGlobal.m_iBattleDifficulty);
            Assert.True(GameGlobal.m_bCanJumpMovie);

            // The walking speed is five times MovSpeed, so MovSpeed 2 gives the 10 asserted after
            // the scene load.
            Cfg.MovSpeed = 2;
            Application.LoadLevel("M0012_34");
            Assert.Equal(10f, Fsm.m_fSpeed);
            World.Hover("Martial", 0, true);
            Assert.StartsWith("2 [", LblCD().Text);

            // Battle speed only applies once unit placement is over, so both the placement call
            // and a frame come before the timeScale check; MyRndSpeed 4 yields a scale of 3.
            World.EnterBattle();
            GameControlTB.UnitPlacementCompleted();
            World.Frame();
            Assert.Equal(3f, Time.timeScale);

            Cfg.RankListCnt = 7;
            // Quitting saves the settings, so RankListCnt 7 is read back from the INI as the
            // string "7".
            World.s_MainWnd.SendMessage("OnApplicationQuit");
            Assert.Equal("7", CommFunc.GetINI("RankListCnt", ""));
        }

        [Fact]
        public void Settings_RoundTripUntilOpenAllMapEndsTheWalk()
        {
            Cfg.BattleDiff = 2;
            Cfg.CtrlTelept = true;
            Cfg.ModelPrefab = "pc2";
            Cfg.MovSpeed = 4;
            Cfg.RplModelPrefab = true;
            // Save writes bools as "1"; RplModelPrefab is not written at all, so reading it
            // returns the caller's default "none".
            Cfg.Save();
            Assert.Equal("1", CommFunc.GetINI("CtrlTelept", ""));
            Assert.Equal("none", CommFunc.GetINI("RplModelPrefab", "none"));

            // The difficulty global is cleared first so the tuple below proves that Load restores
            // it from the stored BattleDiff of 2.
            GameGlobal.m_iBattleDifficulty = 0;
            CfgParam cfg = new CfgParam();
            cfg.Load();
            Assert.Equal((2, true, "pc2", 4, "0"), (GameGlobal.m_iBattleDifficulty, cfg.CtrlTelept, cfg.ModelPrefab, cfg.MovSpeed, cfg.TestText));
            Assert.False(cfg.RplModelPrefab);
        }

        [Fact]
        public void Ini_EmptyKeyBoolsTruncationAndConversions()
        {
            // An empty key returns the default on read, and a write with it returns 0.
            Assert.Equal("d", CommFunc.GetINI("", "d"));
            Assert.Equal(0, CommFunc.SetINI("", 1));
            CommFunc.SetINI("Flag", false);
            Assert.Equal("0", CommFunc.GetINI("Flag", ""));
            // A 200-character value reads back as 127 characters.
            CommFunc.SetINI("Long", new string('x', 200));
            Assert.Equal(127, CommFunc.GetINI("Long", "").Length);
            Assert.Equal("dflt", CommFunc.GetINI("Missing", "dflt"));

            // atoi ignores surrounding spaces and yields 0 for a leading non-digit, for null and
            // for "99999999999", which overflows an int.
            Assert.Equal((12, 0, 0, 0), (CommFunc.atoi(" 12 "), CommFunc.atoi("x1"), CommFunc.atoi(null), CommFunc.atoi("99999999999")));
            // ToHalf maps 3 to 2.5 and 0 to 1, which matches the battle scales in these tests: a
            // speed of 2 gives 2 and a speed of 4 gives 3.
            Assert.Equal((2.5f, 1f), (CommFunc.ToHalf(3), CommFunc.ToHalf(0)));
        }

        [Fact]
        public void WalkingSpeed_FiveTimesMovSpeedTwentyFiveOnTheBigMapNoneInBattle()
        {
            Cfg.SpeedCtrl = true;
            Cfg.MovSpeed = 3;
            Application.LoadLevel("M0012_34");
            Assert.Equal(15f, Fsm.m_fSpeed);
            // On the big map the factor is 25 instead of 5, so MovSpeed 3 gives 75; MovSpeed 0,
            // SpeedCtrl off and battle each fall back to the base of 5.
            GameGlobal.m_bBigMapMode = true;
            Cfg.UpdateSpeed();
            Assert.Equal(75f, Fsm.m_fSpeed);
            GameGlobal.m_bBigMapMode = false;
            Cfg.MovSpeed = 0;
            Cfg.UpdateSpeed();
            Assert.Equal(5f, Fsm.m_fSpeed);
            Cfg.MovSpeed = 3;
            Cfg.SpeedCtrl = false;
            Cfg.UpdateSpeed();
            Assert.Equal(5f, Fsm.m_fSpeed);
            Cfg.SpeedCtrl = true;
            GameGlobal.m_bBattle = true;
            Cfg.UpdateSpeed();
            Assert.Equal(5f, Fsm.m_fSpeed);
        }

        [Fact]
        public void BattleSpeed_ByWhoseTurnAfterPlacementElseOne()
        {
            Cfg.SpeedCtrl = true;
            Cfg.MyRndSpeed = 2;
            Cfg.EmyRndSpeed = 4;
            // timeScale is set to 5 before each frame so that the asserted 1 can only come from a
            // reset done in that frame, both outside battle and during placement.
            Time.timeScale = 5f;
            World.Frame();
            Assert.Equal(1f, Time.timeScale);
            World.EnterBattle();
            Time.timeScale = 5f;
            World.Frame();
            Assert.Equal(1f, Time.timeScale);
            GameControlTB.UnitPlacementCompleted();
            World.Frame();
            Assert.Equal(2f, Time.timeScale);
            // After the turn ends, the enemy speed applies: EmyRndSpeed 4 gives 3.
            // UpdateTime(true) then forces the scale back to 1.
            GameControlTB.OnEndTurn();
            World.Frame();
            Assert.Equal(3f, Time.timeScale);
            Cfg.UpdateTime(true);
            Assert.Equal(1f, Time.timeScale);
            Cfg.SpeedCtrl = false;
            Time.timeScale = 5f;
            World.Frame();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Patches_ResolveTheirTargetsThenGetFnPtrThrowsInThisProcess()
        {
            foreach (string s in new string[] { "OpenAllMap", "HighlightItem", "DisTeamLimit", "Dis4Measurement", "DisEnemyConfuse", "QuickLoadScene", "RplVoice" })
            {
                PropertyInfo p = typeof(CfgParam).GetProperty(s);
                // Setting any of these patch properties through reflection fails with an
                // OverflowException, wrapped by SetValue in a TargetInvocationException.
                Exception e = Assert.Throws<TargetInvocationException>(() => p.SetValue(Cfg, true));
                Assert.IsType<OverflowException>(e.InnerException);
            }
            // A failed patch leaves its property false.
            Assert.False(Cfg.QuickLoadScene || Cfg.RplVoice);
        }

        [Fact]
        public void Replacements_LoadAtOnceLetEveryMemberUseItemsPlayTheAddOnVoice()
        {
            RplCls.clsGame.LoadScene("M0012_34");
            Assert.Equal("M0012_34", Application.loadedLevelName);
            // Passing c_iMaxMember still returns true, so any team member index may use items.
            Assert.True(new RplCls.clsCtrlBackpack().CheckMemberCanUse(TeamStatus.c_iMaxMember));
            World.EnterBattle();
            new RplCls.clsUnitTBAudio().PlaySound(UnitControl.selectedUnit, null);
            Assert.True(GameObject.s_Scene.Find(go => go.name == "SoundPlayer").GetComponent<AudioSource>().isPlaying);
        }
    }
}
