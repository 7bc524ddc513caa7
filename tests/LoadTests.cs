/*
 * Checks the plug-in's page in the ModConfig menu through load and unload and across menu API
 * versions, and that a hand-edited volume is clamped on load.
 */
using System.IO;
using SpiritVale.ModConfig;
using SpiritValeLootBeams;
using Xunit;

public class LoadTests
{
    [Fact]
    public void MenuPageHoldsTheHotkeyUntilUnload()
    {
        Game.Start();
        var page = ModConfigMenu.Pages[Plugin.GUID];
        Assert.Equal(new[] { "HOTKEYS" }, page.Headers);
        Assert.Equal("F5", Assert.Single(page.Hotkeys).Value.ToString());

        Game.Plugin.Unload();
        Assert.False(ModConfigMenu.Pages.ContainsKey(Plugin.GUID));
    }

    [Fact]
    public void PageSkippedWithOldMenuApiOrWithoutMenu()
    {
        ModConfigMenu.Pages.Clear();
        ModConfigMenu.Version = 1;
        try
        {
            Game.Start();
            Assert.False(ModConfigMenu.Pages.ContainsKey(Plugin.GUID));
        }
        finally
        {
            // Restore version 2 even if the test fails, since the menu's static state outlives
            // this test.
            ModConfigMenu.Version = 2;
        }

        Game.Start(withMenu: false);
        Assert.False(ModConfigMenu.Pages.ContainsKey(Plugin.GUID));
    }

    [Fact]
    public void HandEditedVolumeIsClampedAndSaved()
    {
        // 900 is above the 500 cap, so loading clamps it and writes the clamped value back to the
        // file.
        string dir = Game.Start("[1.Categories]\nCustomDropSoundVolume = 900\n");
        Assert.Contains("CustomDropSoundVolume = 500", File.ReadAllText(Game.ConfigPath(dir)));
        Game.OpenPanel("TabSound");
        Assert.Equal("Volume 500%", Host.Text("PageSound/VolLabel"));
    }
}
