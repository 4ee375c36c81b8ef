/*
 * Drives the mod's NPC switches and promotion menu through the host. Each Run's output holds ">
 * command" plus whatever that frame printed, so "> \n" alone means nothing was drawn. Hero fields
 * are set directly between runs to tell the patched getters apart from the stored values.
 */
using CustomSectMod;
using Xunit;

public class NpcTests : HostTest
{
    const string Button = "[门派操作]";

    /// <summary>
    /// F8 opens the window, a click turns promotion on, and F8 closes it again, so later frames
    /// draw only the hero panel and the mod's menu.
    /// </summary>
    void EnablePromotion() => Run("key F8", "click NPC功能", "click 启用晋升贬黜罢黜功能", "key F8");

    [Fact]
    public void Switches_WriteEveryNpcAndForceGettersWhileOn_PlayerLeftToGame()
    {
        var output = Run("key F8", "click NPC功能", "click 所有NPC可招募", "click 所有NPC可杀（取消特殊NPC限制）", "click 所有NPC可恋爱");
        Assert.Contains("已修改 11 个NPC的属性", output);
        Assert.True(World.GetHero(41).recruitAble && World.GetHero(41).loveAble);

        // The stored values are set to the opposite after switching on, so True, True, False on
        // the panel proves the getters override them; the player's panel keeps its stored values.
        var hero = World.GetHero(22);
        (hero.recruitAble, hero.loveAble, hero.speHero) = (false, false, true);
        World.Player().speHero = true;
        Assert.Contains("HeroDetail: 玄苦 force=少林寺 lv=4 leader=False recruitAble=True loveAble=True speHero=False", Run("detail 22"));
        Assert.Contains("recruitAble=False loveAble=False speHero=True", Run("detail 0"));

        Run("click 所有NPC可招募", "click 所有NPC可杀（取消特殊NPC限制）", "click 所有NPC可恋爱");
        (hero.recruitAble, hero.loveAble, hero.speHero) = (false, false, true);
        Assert.Contains("recruitAble=False loveAble=False speHero=True", Run("detail 22"));
    }

    [Fact]
    public void Promotion_DetailShowsButton_MenuConfirmRaisesLevel()
    {
        EnablePromotion();
        Assert.Contains(Button, Run("detail 22"));
        var menu = Run("click 门派操作");
        Assert.Contains("== 操作: 玄苦 ==\n当前等级: 名家\n所属门派: 有\n", menu);
        Assert.Contains("确定要将 玄苦 从 名家 晋升为 宗师 吗？", Run("click 晋升 (+1等级)"));

        // Level 4 is 名家 and level 5 is 宗师; after confirming, the button is no longer drawn.
        var done = Run("click 确认");
        Assert.Contains("[NPC晋升] 玄苦 从 名家 晋升为 宗师", done);
        Assert.Equal(5, World.GetHero(22).heroForceLv);
        Assert.DoesNotContain(Button, done);
    }

    [Fact]
    public void Promotion_StopsAtTopAndBottomLevels()
    {
        EnablePromotion();
        Run("detail 11", "click 门派操作");
        Assert.Contains("该NPC已经是最高等级（宗师），无法继续晋升\n== 操作: 唐傲 ==", Run("click 晋升 (+1等级)"));
        // The menu opened for hero 11 stays open and now names hero 14 without another click on
        // the button.
        Run("detail 14");
        Assert.Contains("该NPC已经是最低等级（武者），无法继续贬黜\n== 操作: 唐小七 ==", Run("click 贬黜 (-1等级)"));
        Assert.Equal((5, 0), (World.GetHero(11).heroForceLv, World.GetHero(14).heroForceLv));
    }

    [Fact]
    public void Promotion_CancelsThenDemotesAndExpels()
    {
        EnablePromotion();
        Run("detail 12", "click 门派操作", "click 贬黜 (-1等级)");
        Assert.EndsWith("> click 取消\n" + Button + "\n", Run("click 取消"));
        Assert.Equal(3, World.GetHero(12).heroForceLv);
        Run("click 门派操作", "click 贬黜 (-1等级)", "click 确认");
        Assert.Equal(2, World.GetHero(12).heroForceLv);

        Run("detail 11", "click 门派操作");
        // Cancelling the menu itself, with no action chosen, draws nothing; cancelling the confirm
        // dialog above left the button drawn.
        Assert.Equal("> click 取消\n", Run("click 取消"));
        Run("detail 11", "click 门派操作", "click 罢黜 (逐出门派)", "click 确认");
        // Expelling keeps the hero's level 5.
        Assert.Equal((-1, false, 5), (World.GetHero(11).belongForceID, World.GetHero(11).isLeader, World.GetHero(11).heroForceLv));
    }

    [Fact]
    public void Promotion_NothingWhenSwitchedOff_PlayerPanelNeverTargeted()
    {
        Assert.DoesNotContain(Button, Run("detail 22"));
        EnablePromotion();
        Run("detail 22", "click 门派操作");
        // Opening the player's own panel does not retarget the open menu.
        Assert.Contains("== 操作: 玄苦 ==", Run("detail 0"));

        Run("key F8", "click 启用晋升贬黜罢黜功能", "click 关闭");
        Assert.Equal("> \n", Run(""));
    }

    [Fact]
    public void PlayerGetForce_GivesOccupiedSectUntilAbandoned()
    {
        Run("key F8", "click [1] 唐门", "type 天机阁", "click 确认占领");
        // While the sect is held, overwriting belongForceID does not change the player's GetForce;
        // after abandoning, the player's GetForce follows belongForceID again.
        World.Player().belongForceID = 10;
        Assert.Equal("天机阁", World.Player().GetForce(false).forceName);
        Assert.Equal("少林寺", World.GetHero(22).GetForce(true).forceName);

        Run("click 放弃掌门之位");
        World.Player().belongForceID = 10;
        Assert.Equal("少林寺", World.Player().GetForce(false).forceName);
    }

    [Fact]
    public void ClearCurrentHero_HidesButtonMenuAndDialogUntilNextHero()
    {
        EnablePromotion();
        Run("detail 22", "click 门派操作", "click 罢黜 (逐出门派)");
        // Clearing between frames hides the button, the menu and the dialog until a new hero panel
        // opens.
        NpcPromotionPatches.ClearCurrentHero();
        Assert.Equal("> \n", Run(""));
        Assert.EndsWith("HeroDetail: 慧明 force=少林寺 lv=2 leader=False recruitAble=False loveAble=False speHero=False\n" + Button + "\n", Run("detail 23"));
    }
}
