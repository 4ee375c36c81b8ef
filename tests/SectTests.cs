/*
 * Occupies, enters, abandons and renames sects through the mod's F8 window, then checks the world
 * data. Clicking a listed sect fills the name field with that sect's name, and a typed line then
 * replaces it. Clearing the old members is the default until its toggle is clicked.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using CustomSectMod;
using Il2Cpp;
using Xunit;

public class SectTests : HostTest
{
    static ForceData Sect(int id) => World.Forces.Find(force => force.forceID == id);
    static string Area(int id) => World.Areas.Find(area => area.areaID == id).areaName;

    [Fact]
    public void Occupy_ClearingMembers_MakesPlayerSoleLeaderAndRenamesAreas()
    {
        // The file is deleted first, so the later comparison sees only what this occupation saved.
        File.Delete("UserData/MelonPreferences.cfg");
        var output = Run("key F8", "click [1] 唐门", "type 天机阁", "click 霸业", "click 确认占领");

        var sect = Sect(1);
        Assert.Equal(("天机阁", "霸业", "#FF0000", 0), (sect.forceName, sect.forceStyle, sect.color, sect.leader));
        Assert.Equal(new[] { 0 }, sect.ownHeros);
        Assert.All(new[] { 11, 12, 13, 14 }, id => Assert.Equal((-1, false), (World.GetHero(id).belongForceID, World.GetHero(id).isLeader)));
        var player = World.Player();
        // With the player as the sole member at level 5, heroLvNum holds exactly one hero, at
        // index 5.
        Assert.Equal((1, 5, true), (player.belongForceID, player.heroForceLv, player.isLeader));
        Assert.All(sect.resourceStore, amount => Assert.Equal(0f, amount));
        Assert.Equal((2000, 1, 1, 100, -100f), (sect.totalPopulation, sect.heroLvNum.Sum(), sect.heroLvNum[5], sect.totalSalary, sect.resourceChange[0]));
        Assert.Contains("总人口: 2000", output);
        Assert.All(new[] { 101, 102, 103, 104 }, id => Assert.Equal("天机阁", Area(id)));
        Assert.Equal("[CustomSectMod]\nEnableMod = true\n", File.ReadAllText("UserData/MelonPreferences.cfg"));
        Assert.Contains("【退出门派】", output);
    }

    [Fact]
    public void Occupy_RefusesBlankNameAndMissingSect_LeavingWorldAsItWas()
    {
        Run("key F8");
        // The whole world is serialized before and after, so any partial write by a refused
        // occupation would show.
        string before = JsonSerializer.Serialize(World);

        Assert.Contains("错误：门派名称不能为空！", Run("click 确认占领"));
        // A name made only of spaces counts as blank, just like no name at all.
        Assert.Contains("错误：门派名称不能为空！", Run("type   ", "click 确认占领"));
        // Sect 5 has a button in the window but no entry among the world's sects, and the mod logs
        // this as an error.
        Assert.Contains("[ERROR] 找不到ID为5的门派数据！", Run("click [5] 茅山派", "click 确认占领"));

        Assert.Equal(before, JsonSerializer.Serialize(World));
        Assert.Equal(-1, Plugin.PlayerSectID);
    }

    [Fact]
    public void Occupy_KeepingMembers_DeposesOldLeaderAndAddsPlayerOnce()
    {
        // Toggling the clear option off first keeps the members: the player is appended after
        // them, and former leader 21 stays in the sect but loses the leader flag.
        Run("key F8", "click 清空原门派弟子（玩家独自当掌门）", "click [10] 少林寺", "click 确认占领");

        Assert.Equal(new[] { 21, 22, 23, 0 }, Sect(10).ownHeros);
        Assert.Equal((10, false), (World.GetHero(21).belongForceID, World.GetHero(21).isLeader));
        Assert.Equal(0, Sect(10).leader);
    }

    [Fact]
    public void StatusPanel_ShowsWandererThenOwnSect()
    {
        Assert.Contains("当前身份: 江湖散人\n", Run("key F8"));
        // No name is typed, so the sect keeps its own; one member shows because the old members
        // were cleared.
        Assert.Contains("当前身份: 【武当派】掌门\n门派风格: 仁义\n门派等级: 4级\n门派成员: 1人\n",
            Run("click [11] 武当派", "click 确认占领"));
    }

    [Fact]
    public void EnterOwnSect_EntersMainAreaAndClosesWindow()
    {
        Run("key F8", "click [11] 武当派", "click 确认占领");
        var output = Run("click 进入门派");

        Assert.Contains("EnterArea: 301 武当派", output);
        Assert.Equal(301, GameController.Instance.playerArea.areaID);
        Assert.DoesNotContain("== 门派占领管理", output);
    }

    [Fact]
    public void EnterOwnSect_WithoutMainAreaInWorld_ReportsAndStaysOpen()
    {
        // Without main area 301, entering fails, the window stays open and the player never moves.
        World.Areas.RemoveAll(area => area.areaID == 301);
        Run("key F8", "click [11] 武当派", "click 确认占领");
        var output = Run("click 进入门派");

        Assert.Contains("错误：找不到门派领地！", output);
        Assert.Null(GameController.Instance.playerArea);
        Assert.Contains("== 门派占领管理", output);
    }

    [Fact]
    public void Abandon_ResetsPlayerAndShowsOccupySide_SectKeepsName()
    {
        Run("key F8", "click [1] 唐门", "type 天机阁", "click 确认占领");
        var output = Run("click 放弃掌门之位");

        var player = World.Player();
        Assert.Equal((-1, 0, false), (player.belongForceID, player.heroForceLv, player.isLeader));
        Assert.Contains("【占领门派】", output);
        Assert.Equal("天机阁", Sect(1).forceName);
    }

    [Fact]
    public void Rename_AnySectAndItsAreas_RefreshesMap_RefusesEmptyName()
    {
        // Sect 11 is renamed without being occupied, and the printed map line shows the map was
        // refreshed.
        var output = Run("key F8", "click 门派改名", "click [11] 武当派", "type 太和宫", "click 确认改名");

        Assert.Equal("太和宫", Sect(11).forceName);
        Assert.All(new[] { 301, 302, 303 }, id => Assert.Equal("太和宫", Area(id)));
        Assert.Contains("Map: 303 太和宫 force=11", output);

        string before = JsonSerializer.Serialize(World);
        // A bare "type" command sends an empty string, which the field takes as the new name.
        Assert.Contains("错误：门派名称不能为空！", Run("type", "click 确认改名"));
        Assert.Equal(before, JsonSerializer.Serialize(World));
    }
}
