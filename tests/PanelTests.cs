/*
 * Drives the plug-in's panel with simulated keys, clicks and mouse drags, checking open and close,
 * category toggles saved to config, and window moves that only a header drag starts.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PanelTests
{
    [Fact]
    public void HotkeyOpensAndClosesThePanel()
    {
        Game.Start();
        // The starting state is read, not assumed, so the test holds whether or not the panel is
        // open after load.
        bool open = Host.Panel != null;
        Host.PressKey(KeyCode.F5);
        Assert.Equal(!open, Host.Panel != null);
        Host.PressKey(KeyCode.F5);
        Assert.Equal(open, Host.Panel != null);
    }

    [Fact]
    public void RowToggleTurnsItsCategoryOff()
    {
        string dir = Game.Start();
        Game.OpenPanel("TabCats");
        Host.Click("PageCats/Toggle_Cosmetic");
        Assert.Equal("OFF", Host.Text("PageCats/Toggle_Cosmetic/L"));
        Assert.Contains("Cosmetic = False", File.ReadAllText(Game.ConfigPath(dir)));
    }

    [Fact]
    public void OnlyADragFromTheHeaderMovesTheWindowAndSavesIt()
    {
        string dir = Game.Start();
        Game.OpenPanel("TabCats");
        // The window starts at (420, 40) from the screen's centre; its header is 242 above that.
        Drag(new Vector3(1380f, 700f, 0f), new Vector3(1280f, 600f, 0f));
        // A drag at y 700 misses the header, so the window did not move and no config was written.
        Assert.False(File.Exists(Game.ConfigPath(dir)));

        // A drag of (-100, -50) from the header moves the window from (420, 40) to (320, -10),
        // which is then saved.
        Drag(new Vector3(1380f, 822f, 0f), new Vector3(1280f, 772f, 0f));
        string config = File.ReadAllText(Game.ConfigPath(dir));
        Assert.Contains("WindowPosX = 320", config);
        Assert.Contains("WindowPosY = -10", config);
    }

    [Fact]
    public void CloseHidesThePanel()
    {
        Game.Start();
        Game.OpenPanel("TabSound");
        Host.Click("PageSound/CloseSound");
        Assert.Null(Host.Panel);
    }

    private static void Drag(Vector3 from, Vector3 to)
    {
        // Press, move and release each take a frame, so the panel sees the drag begin, move and
        // end.
        Input.mousePosition = from;
        Input.SetMouseButton(0, true);
        Host.Frame();
        Input.mousePosition = to;
        Host.Frame();
        Input.SetMouseButton(0, false);
        Host.Frame();
    }
}
