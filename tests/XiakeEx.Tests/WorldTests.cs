/*
 * Tests for the GameEngine commands and the helpers the mod adds: battle control, map travel and
 * its open rules, big-map events, rumour events, talk, teleport, camera, player model replacement,
 * sound, asset hooks and the CommFunc utilities. Each test builds its state through World, which
 * offers scene loads, battle entry and frames, and through the Cfg flags. It then calls a
 * GameEngine method and checks the GameGlobal, UnitControl, GameControlTB and UINGUI statics, or
 * the Msg and Talk text captured from the message and talk windows. Most commands return false and
 * change nothing when their mode does not fit, for example outside battle, during placement, on
 * the big map or while the player is busy.
 */
using System.Collections.Generic;
using Heluo.Data;
using Heluo.Trinity;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using UnityEngine;
using XiakeEx.Host;
using Xunit;

namespace XiakeEx.Tests
{
    /// <summary>
    /// Jobs 16-30: battle, maps, big-map events, camera, model, sound, hooks, helpers.
    /// </summary>
    public class WorldTests : HostTest
    {
        [Fact]
        public void Battle_StartAutoCombatAndEnd()
        {
            World.EnterBattle();
            // During placement, StartBattle ends placement and returns true; a second call is also
            // accepted and leaves it not the player's turn.
            Assert.True(GameEngine.StartBattle());
            Assert.False(GameControlTB.IsUnitPlacementState());
            Assert.True(GameEngine.StartBattle());
            Assert.False(GameControlTB.IsPlayerTurn());
            GameControlTB.OnEndTurn();
            // AutoCombat toggles: switching on returns false and shows the red ON message, and
            // switching off returns true with the blue OFF message.
            Assert.False(GameEngine.AutoCombat());
            Assert.Equal("Auto-Combat [c][FF0000]ON[/c]", UINGUI.m_strMsg);
            Assert.False(GameControlTB.IsPlayerTurn());
            Assert.True(GameEngine.AutoCombat());
            Assert.Equal("Auto-Combat [c][0000FF]OFF[/c]", UINGUI.m_strMsg);
            Cfg.BtlWinOnHP = 2500;
            // Ending with BtlWinOnHP 2500 counts as a win (result 1) and sets team exploit entry 2
            // to the integer 5000 / 3, which is 1666.
            Assert.True(GameEngine.EndBattle());
            Assert.Equal(1, GameControlTB.m_iBattleResult);
            Assert.Equal(5000 / 3, BattleControl.instance.m_teamExploitsList[2].fValue);
            // Once the battle has ended, EndBattle refuses, which is why the next test clears
            // battleEnded before calling it a second time.
            Assert.False(GameEngine.EndBattle());
        }

        [Fact]
        public void Battle_OutOfBattleInPlacementNoPlayerUnitAndTheCappedWinHp()
        {
            Assert.False(GameEngine.StartBattle() || GameEngine.AutoCombat() || GameEngine.EndBattle());
            World.EnterBattle();
            Assert.False(GameEngine.AutoCombat() || GameEngine.EndBattle());
            // With every faction-0 unit removed, StartBattle has no player unit to act on and
            // returns false.
            UnitControl.m_UnitList.RemoveAll(u => u.factionID == 0);
            Assert.False(GameEngine.StartBattle());
            GameControlTB.UnitPlacementCompleted();
            // With a threshold of 4000 the battle is not won and exploit entry 0 stays 0. Raising
            // both the threshold and the first unit's full HP to large values then gives a win.
            Cfg.BtlWinOnHP = 4000;
            GameEngine.EndBattle();
            Assert.Equal(0, GameControlTB.m_iBattleResult);
            Assert.Equal(0f, BattleControl.instance.m_teamExploitsList[0].fValue);
            GameControlTB.battleEnded = false;
            Cfg.BtlWinOnHP = 600000;
            UnitControl.m_UnitList[0].fullHP = 500000;
            GameEngine.EndBattle();
            Assert.Equal(1, GameControlTB.m_iBattleResult);
        }

        [Fact]
        public void MovNext_InBattleSwitchesTheNeigongOfTheSelectedOrShownUnit()
        {
            World.EnterBattle();
            GameControlTB.UnitPlacementCompleted();
            CharacterData leader = Npc(World.c_LeaderID);
            // The selected unit switches to neigong 202, and the leader's in-use flag moves from
            // list entry 0 to entry 1.
            Assert.True(GameEngine.MovNext(true));
            Assert.Equal(202, UnitControl.selectedUnit.unitNeigong.m_iNeigongID);
            Assert.True(leader.NeigongList[1].bUse && !leader.NeigongList[0].bUse);
            // While the info panel shows a different unit, the switch is refused. Once the
            // selected unit is shown again, it works even after the turn ends, and it stops
            // working when the panel is turned off.
            UINGUI.instance.uiUnitInfo.Show(UnitControl.m_UnitList[1]);
            Assert.False(GameEngine.MovNext(true));
            UINGUI.instance.uiUnitInfo.Show(UnitControl.selectedUnit);
            GameControlTB.OnEndTurn();
            Assert.True(GameEngine.MovNext(true));
            UINGUI.instance.uiUnitInfo.isOn = false;
            Assert.False(GameEngine.MovNext(true));
        }

        [Fact]
        public void ShowMsg_TheBattleUiInBattleElseTheMapMessageWindow()
        {
            GameEngine.ShowMsg("a");
            World.EnterBattle();
            GameEngine.ShowMsg("b");
            Assert.Equal(("a", "b"), (Msg, UINGUI.m_strMsg));
            // The int is written as six hex digits, so 0xFF becomes 0000FF.
            Assert.Equal("[c][0000FF]x[/c]", GameEngine.ForamtColor("x", 0xFF));
        }

        [Fact]
        public void GotoMap_ShowsTheNameSetsTransferPositionAndFacingLoadsTheScene()
        {
            Assert.True(GameEngine.GotoMap(1234));
            Assert.Equal("洛陽", Msg);
            Assert.Equal("M0012_34", Application.loadedLevelName);
            // GotoMap sets the transfer position's x and z and the facing before it loads the
            // scene.
            Assert.Equal((10f, 20f, 90f), (GameGlobal.m_TransferPos.x, GameGlobal.m_TransferPos.z, GameGlobal.m_fDir));
        }

        [Fact]
        public void Maps_OpenRulesAndWhenGotoMapRefuses()
        {
            Assert.True(GameEngine.IsMapNodeOpen(1234));
            Assert.False(GameEngine.IsMapNodeOpen(2000));
            Assert.False(GameEngine.IsMapNodeOpen(99));
            Condition close = new Condition();
            close.m_Parameter.m_sVal = "Q001";
            // Adding a close condition to the map node is enough to make an otherwise open node
            // report closed.
            Game.MapID.GetMapIDNode("M0012_34").m_CloseCdn.Add(close);
            Assert.False(GameEngine.IsMapNodeOpen(1234));

            // Node 1000 is refused but its name is still shown. Unknown nodes, big-map mode and a
            // busy player are also refused, and the level stays "M0010_00".
            Assert.False(GameEngine.GotoMap(1000));
            Assert.Equal("杭州", Msg);
            Assert.False(GameEngine.GotoMap(99));
            GameGlobal.m_bBigMapMode = true;
            Assert.False(GameEngine.GotoMap(1));
            GameParam.m_bPlayerBusy = true;
            Assert.False(GameEngine.GotoMap(1234));
            Assert.Equal("M0010_00", Application.loadedLevelName);
        }

        [Fact]
        public void BigMapEvents_OpenUncollectedPriorityLastAndRunByNumber()
        {
            Assert.False(GameEngine.IsBigMapEventOpen(1));
            // Event numbers are 1-based positions in this two-entry list, so 2 names the second
            // quest, and 3 gives an empty name and cannot run.
            Assert.Equal(new string[] { "山寨風雲", "武林大會" }, GameEngine.GetBigMapEvent().ConvertAll(q => q.m_strQuestName));
            Assert.True(GameEngine.IsBigMapEventOpen(2));
            Assert.Equal(("武林大會", ""), (GameEngine.GetBigMapEventName(2), GameEngine.GetBigMapEventName(3)));
            GameGlobal.m_bBigMapMode = true;
            // Running an event takes the transfer x from the player's current position, which is 7
            // here.
            Player.transform.position = new Vector3(7, 0, 0);
            Assert.True(GameEngine.RunBigMapEvent(1));
            Assert.Equal(7f, GameGlobal.m_TransferPos.x);
            Assert.Equal("山寨風雲：事件開始。", Talk);
            Assert.False(GameEngine.RunBigMapEvent(3));
        }

        [Fact]
        public void RunRomur_NpcEventsOrARoundAndARomurQuestEitherWay()
        {
            GameEngine.RunRomur();
            // By default, a rumour call sets the NPC event count to 4 and leaves the round at 0.
            // With NoRomurNPC the round advances to 1 instead and the count stays 4. Both paths
            // set a rumour quest.
            Assert.Equal((4, 0), (NpcRandomEvent.m_iEventCount, YoungHeroTime.m_instance.m_iRound));
            Assert.Contains(MissionStatus.m_instance.m_strRomurQuestID, QuestDataManager.Singleton.m_RomurQuestList);
            MissionStatus.m_instance.m_strRomurQuestID = "";
            Cfg.NoRomurNPC = true;
            GameEngine.RunRomur();
            Assert.Equal((4, 1), (NpcRandomEvent.m_iEventCount, YoungHeroTime.m_instance.m_iRound));
            Assert.NotEqual("", MissionStatus.m_instance.m_strRomurQuestID);
        }

        [Fact]
        public void SetTalkNpc_ShowsTheTalkGroupWhenThePlayerIsFree()
        {
            Assert.True(GameEngine.SetTalkNpc("T0001"));
            Assert.Equal("徐子怡：少俠請留步。", Talk);
            GameParam.m_bPlayerBusy = true;
            Assert.False(GameEngine.SetTalkNpc("T0001"));
        }

        [Fact]
        public void Teleport_PutsThePlayerAtTheClickedDestinationOnlyWithCtrlTelept()
        {
            // MoveTo only sets a destination; the position changes only when Teleport runs with
            // CtrlTelept on, and that call also clears the moving flag.
            Fsm.MoveTo(new Vector3(3, 0, 4));
            GameEngine.Teleport();
            Assert.Equal(0f, Player.transform.position.x);
            Cfg.CtrlTelept = true;
            GameEngine.Teleport();
            Assert.Equal((3f, 4f, false, "Teleport"), (Player.transform.position.x, Player.transform.position.z, Fsm.m_bMoving, Msg));
        }

        [Fact]
        public void ChgCam_OnlyWithFreeCameraTenfoldOnTheBigMapDisCamLmtWidens()
        {
            OrbitCam cam = GameObject.FindWithTag("MainCamera").GetComponentInChildren<OrbitCam>();
            // Without FreeCamera the distance stays at 10.
            GameEngine.ChgCam(5);
            Assert.Equal(10f, cam.Distance);
            Cfg.FreeCamera = true;
            // The distance goes from 10 to 15, and MaxDistance and MinRotation become 20 and -45.
            GameEngine.ChgCam(5, 10, -10);
            Assert.Equal((15f, 10f, -10f, 20f, -45f), (cam.Distance, cam.Rotation, cam.Tilt, cam.MaxDistance, cam.MinRotation));
            Cfg.DisCamLmt = true;
            GameGlobal.m_bBigMapMode = true;
            // On the big map the distance step is tenfold, so 1 adds 10 and gives 25. DisCamLmt
            // widens MaxDistance to 30 and the rotation and tilt limits to ±180.
            GameEngine.ChgCam(1);
            Assert.Equal((25f, 30f, -180f, 180f), (cam.Distance, cam.MaxDistance, cam.MinRotation, cam.MaxTilt));
        }

        [Fact]
        public void CreateModel_OnSceneLoadThenTheNextTeamModelReplacesThePlayer()
        {
            Cfg.RplModelPrefab = Cfg.AutoRplModel = true;
            Cfg.CurModelPrefab = "pc2";
            GameObject old = Player;
            old.transform.localPosition = new Vector3(1, 2, 3);
            PortalEffect portal = Object.FindObjectsOfType<PortalEffect>()[0];
            // The scene load replaces the player with a copy of the chosen prefab. The copy keeps
            // the local position, gets PlayerController and CharacterController, and has its
            // weapon trail off. The portal's private Player field is repointed, and the old object
            // is removed.
            Application.LoadLevel("M0012_34");
            Assert.Equal("pc2_ModelPrefab", Player.name);
            Assert.Same(Player.GetComponent<PlayerController>(), PlayerController.m_Instance);
            Assert.NotNull(Player.GetComponent<CharacterController>());
            Assert.Equal((1f, false, "Created"), (Player.transform.localPosition.x, Player.GetComponent<MeleeWeaponTrail>().Emit, Msg));
            Assert.Same(Player.transform, CommFunc.GetPriField(portal, "Player"));
            Assert.DoesNotContain(old, GameObject.s_Scene);
            // The next call moves on to another team model, here pc4.
            GameEngine.CreateModel(false);
            Assert.Equal(("pc4", "pc4_ModelPrefab"), (Cfg.CurModelPrefab, Player.name));
        }

        [Fact]
        public void CreateModel_ShortNameIsTheLeaderANonPlayerCopyIsScaledNoneInBattle()
        {
            Cfg.ModelScale = 2;
            // The name "x" stands for the leader; the copy is placed as an NPC scaled by
            // ModelScale, and the player itself is not replaced.
            GameEngine.CreateModel("x", false);
            GameObject npc = GameObject.FindWithTag("Npc");
            Assert.Equal(("pc1_ModelPrefab", 2f, "pc1"), (npc.name, npc.transform.localScale.x, Player.name));
            Cfg.RplModelPrefab = true;
            GameGlobal.m_bBattle = true;
            // In battle no model is chosen, so CurModelPrefab stays null.
            GameEngine.CreateModel(false);
            Assert.Null(Cfg.CurModelPrefab);
        }

        [Fact]
        public void PlaySound_PlaysTestOggOnTheHiddenSoundPlayer()
        {
            Assert.True(GameEngine.PlaySound(World.c_LeaderID));
            AudioSource source = GameObject.s_Scene.Find(go => go.name == "SoundPlayer").GetComponent<AudioSource>();
            // The clip plays once at volume 0.8 on the SoundPlayer object.
            Assert.Equal((true, 0.8f, "test", false), (source.isPlaying, source.volume, source.clip.name, source.loop));
        }

        [Fact]
        public void TestCmd_DoublesThePlayerSetsAfterModeReloadsNpcData()
        {
            GameEngine.TestCmd();
            Assert.Equal((2f, true, "Reload All NPC Data"), (Player.transform.localScale.x, GameGlobal.m_bAffterMode, Msg));
        }

        [Fact]
        public void Hooks_PreloadKeepsTheNameEndLoadPassesTheObjectOn()
        {
            string sName = "Xyg_NEW_Xuan01";
            // Preload returns the name unchanged, and EndLoad passes its argument on, including
            // null.
            AssetLoad.Preload(ref sName);
            Assert.Equal("Xyg_NEW_Xuan01", sName);
            GameObject go = new GameObject("a");
            Assert.Same(go, AssetLoad.EndLoad(go));
            Assert.Null(AssetLoad.EndLoad(null));
            AnimationPlay.BeforePlay(go.AddComponent<Animation>(), "stand01");
        }

        [Fact]
        public void CommFunc_RangeFilesXmlReflectionMethodNameResources()
        {
            Assert.Equal(3, CommFunc.Range(3, 3));
            // The upper bound is exclusive, so Range(3, 5) yields 3 or 4, and equal bounds return
            // that value.
            Assert.InRange(CommFunc.Range(3, 5), 3, 4);
            string sFile = s_Path + "arr.txt";
            // The second write appends "c"; FileToArr splits the text into lines with no empty
            // last entry, and a missing file gives an empty array.
            CommFunc.StrToFile(sFile, "a\nb\n", false);
            CommFunc.StrToFile(sFile, "c", true);
            Assert.Equal(new string[] { "a", "b", "c" }, CommFunc.FileToArr(sFile));
            Assert.Empty(CommFunc.FileToArr(s_Path + "none.txt"));
            Assert.False(CommFunc.StrToFile(s_Path + "none/x.txt", "x", false));
            // Non-XML text fails to deserialize and gives null.
            Assert.Null(CommFunc.XmlFileToObj<List<NpcDataNode>>(sFile));

            CtrlCharacter ctrl = new CtrlCharacter(Npc(World.c_LeaderID));
            // SetPriField and GetPriField reach a private field by name; a null target reads as
            // null.
            CommFunc.SetPriField(ctrl, "m_CurCaraData", Npc(210002));
            Assert.Same(Npc(210002), CommFunc.GetPriField(ctrl, "m_CurCaraData"));
            Assert.Null(CommFunc.GetPriField(null, "m_CurCaraData"));
            StoreDataNode node = (StoreDataNode)CommFunc.RunPriMethod(StoreDataManager.Singleton, "ClickStoreDataNode", World.c_TalkNpcID);
            Assert.Equal(World.c_TalkNpcID, node.m_iStoreID);

            // The name is the type's full name joined directly to the method name, and a depth
            // past the stack yields "".
            Assert.Equal("XiakeEx.Tests.WorldTestsCommFunc_RangeFilesXmlReflectionMethodNameResources", CommFunc.GetCurMethodName());
            Assert.Equal("", CommFunc.GetCurMethodName(999));
            Assert.Equal("", CommFunc.GetStrFromResource("none.txt"));
        }
    }
}
