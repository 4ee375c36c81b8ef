/*
 * Checks the mod's startup output and preference, and the F8 window's tabs, switching and hiding.
 */
using CustomSectMod;
using Xunit;

public class WindowTests : HostTest
{
    const string Window = "== 门派占领管理 (F8切换) ==";

    [Fact]
    public void Load_CreatesPreferenceAppliesPatchesAndPrintsBanner()
    {
        Assert.Contains("[CustomSectMod] 门派占领Mod v1.0 已加载!", StartOutput);
        // On load, the mod creates the preference entry with true as its value.
        Assert.True(((Plugin)GameHost.Mod).EnableMod.Value);

        Plugin.AllNPCKillable = true;
        Assert.False(World.GetHero(22).speHero);
    }

    [Fact]
    public void F8_OpensWindowWithTabs_TabsSwitch_CloseAndF8Hide()
    {
        Assert.DoesNotContain(Window, Run(""));
        var open = Run("key F8");
        Assert.Contains(Window, open);
        Assert.Contains("[占领/退门]\n[门派改名]\n[NPC功能]\n", open);
        Assert.Contains("【占领门派】", open);

        Assert.Contains("【门派改名】", Run("click 门派改名"));
        Assert.Contains("【NPC功能开关】", Run("click NPC功能"));
        Assert.DoesNotContain(Window, Run("click 关闭"));

        // F8 reopens the window on the NPC tab that was open before it was closed.
        Assert.Contains("【NPC功能开关】", Run("key F8"));
        Assert.DoesNotContain(Window, Run("key F8"));
    }
}
