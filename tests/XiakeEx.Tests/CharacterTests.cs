/*
 * Checks the add-on's character features against the host world: NPC data files, the rank list,
 * talk output, stores, the NPC map rule, the team and the character screen's skill actions. Each
 * test builds on HostTest, so it starts in a fresh world with no config or NPC file on disk. It
 * sets Cfg options, calls GameEngine or a manager class, and reads the result back from the talk
 * or map message window, the character data or the XML file.
 */
using System.Collections.Generic;
using System.IO;
using Heluo.Data;
using Heluo.Trinity;
using Heluo.Wulin;
using Heluo.Wulin.UI;
using XiakeEx.Host;
using Xunit;

namespace XiakeEx.Tests
{
    /// <summary>
    /// Jobs 6-15: NPC data, rank list, talk, store, NPC map rule, team, character screen.
    /// </summary>
    public class CharacterTests : HostTest
    {
        [Fact]
        public void NpcData_EditedFileLoadedAtSceneLoadReplacesAndRelinksById()
        {
            // Save writes the current NPC data to s_NpcFile. The test then edits the file,
            // renaming one NPC and removing another, and with SaveNpcData on, Restart loads the
            // edited file.
            new clsNpcDataNodeMngr().Save();
            List<NpcDataNode> ls = CommFunc.XmlFileToObj<List<NpcDataNode>>(s_NpcFile);
            ls.Find(n => n.m_iNpcID == 210002).m_strNpcName = "晴兒";
            ls.RemoveAll(n => n.m_iNpcID == 210003);
            CommFunc.ObjToXmlFile(ls, s_NpcFile);
            CommFunc.SetINI("SaveNpcData", true);
            Restart();
            Assert.Equal("晴兒", NpcDataManager.Singleton.GetNpcName(210002));
            Assert.Equal("晴兒", Npc(210002)._NpcDataNode.m_strNpcName);
            // 210003 is absent from the file yet keeps its game name, so a missing entry leaves
            // the game's node in place.
            Assert.Equal("杜劍泉", NpcDataManager.Singleton.GetNpcName(210003));
        }

        [Fact]
        public void NpcData_MissingOrEmptyFileKeepsTheGameDataAndDeleteRemovesIt()
        {
            clsNpcDataNodeMngr mngr = new clsNpcDataNodeMngr();
            mngr.Load();
            // When no file exists, GetData gives the very node the NPC already uses. The same
            // holds after an empty list is written.
            Assert.Same(Npc(World.c_LeaderID)._NpcDataNode, mngr.GetData(World.c_LeaderID));
            CommFunc.ObjToXmlFile(new List<NpcDataNode>(), s_NpcFile);
            mngr = new clsNpcDataNodeMngr();
            mngr.Load();
            Assert.Same(Npc(World.c_LeaderID)._NpcDataNode, mngr.GetData(World.c_LeaderID));
            Assert.Null(mngr.GetData(999));
            mngr.Delete();
            Assert.False(File.Exists(s_NpcFile));
        }

        [Fact]
        public void RankList_ByFullHpPlusSpInTheTalkWindowMonstersSkipped()
        {
            GameEngine.RankList();
            // The leader heads the list with 1500 HP plus 850 SP. The zero-valued NPC comes after
            // the "--" separator at the end.
            Assert.StartsWith(" 2 杜天衡   HP [c][405600]1500[/c] / SP [c][808000]850[/c] *\n 4 上官晴", Talk);
            Assert.DoesNotContain("狼王", Talk);
            Assert.DoesNotContain("山賊", Talk);
            Assert.EndsWith("--\n 7 路人     HP [c][405600]0[/c] / SP [c][808000]0[/c]  \n", Talk);
        }

        [Fact]
        public void RankList_CountKeepsTheMonsterSlotNoneRanksZeroBusyShowsNothing()
        {
            Cfg.RankListCnt = 2;
            GameEngine.RankList();
            // With a count of 2, the list holds one line numbered 2 and no monster, so the skipped
            // monster still uses a place.
            Assert.Equal(" 2 杜天衡   HP [c][405600]1500[/c] / SP [c][808000]850[/c] *\n", Talk);
            // GetRank is 0 for monster 400001 and 1500 + 850 = 2350 for the leader.
            Assert.Equal((0, 2350), (Npc(400001).GetRank(), Npc(World.c_LeaderID).GetRank()));
            GameParam.m_bPlayerBusy = true;
            Cfg.RankListCnt = 1;
            GameEngine.RankList();
            // While the player is busy, neither RankList nor ShowMsg writes, so the window still
            // holds the earlier list.
            clsTalkMngr.ShowMsg("x");
            Assert.StartsWith(" 2 杜天衡", Talk);
        }

        [Fact]
        public void TalkMsg_FourNonEmptyLinesANodeInOneExtraTalkGroup()
        {
            clsTalkMngr.ShowMsg("x");
            // The blank line is dropped and the rest are cut into nodes of four lines: a to d,
            // then e and f. Only one ExtraTalk group exists, although ShowMsg ran twice.
            clsTalkMngr.ShowMsg("a\n\nb\nc\nd\ne\nf");
            Assert.Single(clsTalkMngr.GetMapTalkTypeNodeList(), n => n.m_strTalkGroupID == "ExtraTalk");
            List<MapTalkNode> ls = Game.MapTalkData.GetMapTalkTypeNode("ExtraTalk").m_MapTalkNodeList;
            Assert.Equal(new string[] { "a\nb\nc\nd\n", "e\nf\n" }, ls.ConvertAll(n => n.m_strManager));
            Assert.Equal(World.c_TalkNpcID, ls[1].m_iNpcID);
            // In the window, nodes are joined by a "--" line.
            Assert.Equal("a\nb\nc\nd\n--\ne\nf\n", Talk);
        }

        [Fact]
        public void Store_ListsTheNpcItemsAndPutsThemInHisStore()
        {
            // Each line is the item name and its count in brackets, then a space. An NPC without
            // items gives an empty string.
            Assert.Equal("金創藥 (5) \n鐵劍 (1) \n", clsStoreMngr.GetAllItemText(World.c_TalkNpcID));
            Assert.Equal("", clsStoreMngr.GetAllItemText(999));
            clsStoreMngr store = new clsStoreMngr();
            // AddNpcToStore fails for an NPC without items. Otherwise it puts one node per item
            // into the first store, the first node being item 1 with amount 5 under an ItemCount
            // condition.
            Assert.False(store.AddNpcToStore(999));
            Assert.True(store.AddNpcToStore(World.c_TalkNpcID));
            List<StoreItemNode> ls = StoreDataManager.Singleton.m_StoreDataNodeList[0].m_StoreItemNodeList;
            Assert.Equal(2, ls.Count);
            Assert.Equal((1, 5, true, ConditionKind.ItemCount), (ls[0].m_iItemID, ls[0].m_iBuyAmount, ls[0].bAnd, ls[0].m_ConditionList[0]._iType));
            Assert.Equal(1, ItemDataManager.Singleton.GetItemDataNode(1).m_iItemStack);
        }

        [Fact]
        public void NpcMapRule_CloseConditionHidesShowConditionDecidesNoneShows()
        {
            MapNpcDataNode node = MapIconManager.Singleton.m_MapNpcDataList[0];
            clsNpcMapNodeMngr mngr = new clsNpcMapNodeMngr();
            mngr.ExportAll();
            // The node starts open with one show condition. A close condition naming Q001 hides
            // it, one naming Q009 does not, and a show condition naming Q009 hides it. With no
            // conditions at all it is open.
            Assert.True(mngr.CheckNpcOpen(node));
            Assert.Single(node.m_ShowSCondition);
            Condition close = new Condition();
            close.m_Parameter.m_sVal = "Q001";
            node.m_CloseSCondition.Add(close);
            Assert.False(mngr.CheckNpcOpen(node));
            close.m_Parameter.m_sVal = "Q009";
            Assert.True(mngr.CheckNpcOpen(node));
            node.m_ShowSCondition[0].m_Parameter.m_sVal = "Q009";
            Assert.False(mngr.CheckNpcOpen(node));
            node.m_ShowSCondition.Clear();
            node.m_CloseSCondition.Clear();
            Assert.True(mngr.CheckNpcOpen(node));
        }

        [Fact]
        public void Team_AnOpenNpcJoinsAndHisNameIsShown()
        {
            // IsNpcNodeOpen is false for the leader and for an unknown ID. After the talk NPC
            // joins, the team has 4 members and she is no longer open, so a second AddToTeam shows
            // no message.
            Assert.False(GameEngine.IsNpcNodeOpen(World.c_LeaderID));
            Assert.False(GameEngine.IsNpcNodeOpen(999));
            Assert.True(GameEngine.IsNpcNodeOpen(World.c_TalkNpcID));
            GameEngine.AddToTeam(World.c_TalkNpcID);
            Assert.Equal("#徐子怡#", Msg);
            Assert.Equal(4, GameEngine.GetTeamList().Count);
            Assert.False(GameEngine.IsNpcNodeOpen(World.c_TalkNpcID));
            GameEngine.ShowMsg("");
            GameEngine.AddToTeam(World.c_TalkNpcID);
            Assert.Equal("", Msg);
        }

        [Fact]
        public void SkillHover_AnAbilityShowsItsCdAndAreaOnTheCdLabel()
        {
            Cfg.AppendSkillAera = true;
            World.Hover("Martial", 0, true);
            // With AppendSkillAera on, the CD label holds the cooldown and then the area in
            // brackets.
            Assert.Equal("2 [距離3單體]", LblCD().Text);
        }

        [Fact]
        public void SkillHover_EachTargetAreaAndNoAbilityLeavesTheLabel()
        {
            Cfg.AppendSkillAera = true;
            RoutineNewDataNode r = Npc(World.c_LeaderID).RoutineList[0].m_Routine;
            r.m_iAOE = 2;
            // AOE is 2 in every case. Area 0 with a target to select gives range 3 plus radius 2,
            // and without one a self-centred radius 2. Areas 1 to 3 give shapes of length 3, and
            // area 4 leaves the brackets empty.
            var aCase = new (int, bool, string)[] { (0, true, "距離3 範圍2"), (0, false, "自身範圍2"), (1, true, "直線3"), (2, true, "扇形3"), (3, true, "十字3"), (4, true, "") };
            foreach (var c in aCase)
            {
                (r.m_iTargetArea, r.m_bNeedToSelectTarget) = (c.Item1, c.Item2);
                World.Hover("Martial", 0, true);
                Assert.Equal("2 [" + c.Item3 + "]", LblCD().Text);
            }
            World.Hover("Talent", 0, true);
            World.Hover("Neigong", 0, true);
            // The label still holds the last martial case, "2 []", so hovering Talent or Neigong
            // does not write it.
            Assert.Equal("2 []", LblCD().Text);
        }

        [Fact]
        public void DelSkill_TalentBackToTheLeaderRoutineAndNeigongRemovedTotalsRefreshed()
        {
            CharacterData leader = Npc(World.c_LeaderID), qing = Npc(210002);
            Game.UI.Get<UICharacter>().Show(qing);
            World.Hover("Talent", 0, true);
            // Deleting another character's talent moves it to the leader, who then has talent 13.
            Assert.True(GameEngine.DelSkillEvent());
            Assert.Empty(qing.TalentList);
            Assert.Contains(13, leader.TalentList);

            Game.UI.Get<UICharacter>().Show(leader);
            World.Hover("Martial", 0, true);
            GameEngine.DelSkillEvent();
            World.Hover("Neigong", 1, true);
            GameEngine.DelSkillEvent();
            // After the hovered martial art and neigong 1 are removed, the leader's total HP is
            // 1300 and the screen text is rebuilt.
            Assert.Equal(1300, leader.GetTotalProperty().Get(CharacterData.PropertyType.HP));
            Assert.Equal("降龍掌 九陽功 Talent 11,12,13", Game.UI.Get<UICharacter>().m_strShow);
            World.Hover("Neigong", 0, false);
            // With the last Hover argument false, nothing is deleted and the call returns false.
            Assert.False(GameEngine.DelSkillEvent());
        }

        [Fact]
        public void MovNext_MovesTheHoveredSkillElseTheCharacterInTheTeam()
        {
            CharacterData leader = Npc(World.c_LeaderID);
            World.Hover("Martial", 0, true);
            // Moving the first martial art returns false, but routine 102 now comes first. The
            // same applies to neigong 202.
            Assert.False(GameEngine.MovNext(true));
            Assert.Equal(102, leader.RoutineList[0].m_Routine.m_iRoutineID);
            World.Hover("Neigong", 1, true);
            GameEngine.MovNext(false);
            Assert.Equal(202, leader.NeigongList[0].m_Neigong.m_iNeigongID);
            World.Hover("Neigong", 1, false);
            // With the last Hover argument false, the character moves in the team instead. True
            // puts the leader at index 1, and false then succeeds once and fails the next time.
            Assert.True(GameEngine.MovNext(true));
            Assert.Same(leader, GameEngine.GetTeamList()[1]);
            Assert.True(GameEngine.MovNext(false));
            Assert.False(GameEngine.MovNext(false));
        }

        [Fact]
        public void SwapBody_SwapsModelsWithTheIndexedMemberAndSavesNpcData()
        {
            CharacterData leader = Npc(World.c_LeaderID), qing = Npc(210002);
            Cfg.SwapBodyIdx = 1;
            Cfg.SaveNpcData = true;
            // Fails while no character is shown. For the leader with index 1, it swaps models pc1
            // and pc2, shows both names and writes the file because SaveNpcData is on. Index 3
            // fails.
            Assert.False(GameEngine.SwapBody());
            Game.UI.Get<UICharacter>().Show(leader);
            Assert.True(GameEngine.SwapBody());
            Assert.Equal("杜天衡 <==> 上官晴", Msg);
            Assert.Equal(("pc2", "pc1"), (leader._NpcDataNode.m_str3DModel, qing._NpcDataNode.m_str3DModel));
            Assert.Equal("pc2", CommFunc.XmlFileToObj<List<NpcDataNode>>(s_NpcFile)[0].m_str3DModel);
            Cfg.SwapBodyIdx = 3;
            Assert.False(GameEngine.SwapBody());
        }
    }
}
