/*
 * Checks HTTPManager's admin calls against the test server's user table. SetUserState stores
 * AdminUserState under AdminUserFileName, and GetUserList logs each entry as "name state". The
 * test waits for both through Frames, with the calls made directly or by the keys 2 and 1.
 */
using UnityEngine;
using Xunit;

public class AdminTests : Game
{
    [Fact]
    public void SetUserStateAndGetUserList()
    {
        var manager = StartMain();
        manager.AdminUserFileName = "用户A.Txt";
        manager.AdminUserState = "已封禁";
        manager.SetUserState();
        // The name goes out as "用户A.Txt" but is expected under "用户A.txt", with the extension
        // lowercased.
        Assert.True(Frames(() => server.users.TryGetValue("用户A.txt", out var s) && s == "已封禁"));
        manager.GetUserList();
        Assert.True(Frames(() => log.ToString().Contains("用户A.txt 已封禁")));
    }

    [Fact]
    public void KeysOneAndTwoInMain()
    {
        var manager = StartMain();
        manager.AdminUserFileName = "用户B.txt";
        manager.AdminUserState = "正常";
        Player.Press(KeyCode.Alpha2);
        Assert.True(Frames(() => server.users.TryGetValue("用户B.txt", out var s) && s == "正常"));
        Player.Press(KeyCode.Alpha1);
        Assert.True(Frames(() => log.ToString().Contains("用户B.txt 正常")));
    }
}
