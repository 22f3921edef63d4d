/*
 * Tests the agent screens of the main scene and the Read component's database calls against a live
 * MariaDB. Agent stores the test's code as GCode, makes that code's tables through the stored
 * procedure 创建代理商表, can list the agent in 代理商表, seeds gallery prefs and starts the main scene. Sql
 * opens a separate connection for each statement, and Connections counts the server's open
 * sessions for the app's user, so a test can see connections left open by the code under test.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Against the MariaDB that db/start runs, with rows each test puts in under its own agent code.
public class AgentTests : Game
{
    /// <summary>
    /// T plus the first 7 hex digits of a new Guid in capitals, such as T3FA09C1C, cut to 8
    /// characters. A new one is made for each test instance, so the tables of different tests never
    /// share a name.
    /// </summary>
    string code = "T" + Guid.NewGuid().ToString("N").Substring(0, 7).ToUpper();

    static object Sql(string sql, params object[] values)
    {
        // Each setting comes from the environment or falls back to the default given. utf8mb4
        // carries the Chinese table and column names and values.
        using var con = new MySqlConnection($"Server={Scenes.Env("DB_HOST", "127.0.0.1")};Database={Scenes.Env("DB_NAME", "painting")};User={Scenes.Env("DB_USER", "painting")};Password={Scenes.Env("DB_PASSWORD", "painting")};Charset=utf8mb4");
        con.Open();
        var cmd = new MySqlCommand(sql, con);
        // The values bind in order as @p0, @p1 and so on. Table names cannot be parameters, so the
        // tests put them into the SQL text.
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// MySQL returns COUNT(*) as a 64-bit integer, so the unboxing cast is to long.
    /// </summary>
    static long Connections() => (long)Sql("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = @p0", Scenes.Env("DB_USER", "painting"));

    /// <summary>
    /// With listed false the code has tables but no row in 代理商表. paintings sets Data_imgCount, and
    /// GPGallery0 holds one painting in either case.
    /// </summary>
    HTTPManager Agent(bool listed = true, int paintings = 1)
    {
        PlayerPrefs.SetString("GCode", code);
        Sql("CALL 创建代理商表(@p0)", code);
        if (listed) Sql("INSERT INTO 代理商表 (code, name, phone, alipay) VALUES (@p0, '李四', '139', @p1)", code, "alipay-" + code);
        PlayerPrefs.SetString("Data_imgCount", paintings.ToString());
        PlayerPrefs.SetString("GPGallery0", Painting("代理"));
        return StartMain();
    }

    [Fact]
    public void CheckDLModeShowsTheAgentButtonOnlyForAnAgent()
    {
        Agent();
        Assert.Equal(1.68f, Scale("DLSBtn"));
        Player.Reset();
        // Adding a letter gives a fresh code with its own tables, so the unlisted and
        // zero-painting cases do not see the earlier agent's row.
        code += "X";
        Agent(false);
        // The button is shown at scale 1.68 only for a listed agent, even with no paintings, and
        // is hidden at scale 0 otherwise.
        Assert.Equal(0, Scale("DLSBtn"));
        Player.Reset();
        code += "Y";
        Agent(paintings: 0);
        Assert.Equal(1.68f, Scale("DLSBtn"));
    }

    [Fact]
    public void DLSBtnEventOpensTheWallet()
    {
        var manager = Agent();
        Sql($"INSERT INTO `{code}_提现表` (code, balance) VALUES (@p0, 12.5)", code);
        manager.DLSBtnEvent();
        // A balance of 12.5 shows with two decimals as 12.50.
        Assert.Equal("账户余额(元):12.50", manager.qianbaoText.text);
        Assert.Equal("alipay-" + code, manager.alipayInfoText.text);
        Assert.True(manager.qianbaoGroup.activeSelf && manager.settingGroup2.activeSelf && !manager.settingGroup1.activeSelf);
        manager.DLSBackBtnEvent();
        Assert.True(manager.settingGroup1.activeSelf && !manager.settingGroup2.activeSelf);
    }

    [Fact]
    public void BillsAndUsersListAsOrderItemsAndOpeningAgainReplacesThem()
    {
        var manager = Agent();
        Sql($"INSERT INTO `{code}_分润订单表` (order_no, user_id, amount, share, work) VALUES ('D1', 'U1', 30, 3, '天空之城'), ('D2', 'U2', 50, 5, '海')");
        Sql($"INSERT INTO `{code}_代理商名下用户表` (user_id) VALUES ('U1')");
        manager.DLSBtnEvent();
        manager.ZhangdanBtnEvent();
        var bills = GameObject.Find("ZhangDanContent").transform;
        // The list is opened twice and after one frame it holds 2 items rather than 4, so opening
        // it again replaces the earlier items.
        manager.ZhangdanBtnEvent();
        Frames(1);
        Assert.Equal(2, bills.childCount);
        // Each bill reads order number, user id, amount and share with two decimals, then the work
        // name, with a blank line between each part.
        Assert.Equal("D1\n\n用户ID:U1\n\n订单金额:30.00\n\n获得分润:3.00\n\n作品名称:天空之城", bills.GetChild(0).GetChild(0).GetComponent<Text>().text);

        manager.YonghuBtnEvent();
        var users = GameObject.Find("YongHuContent").transform;
        Assert.Equal(1, users.childCount);
        // A user item starts with its 1-based position in the list.
        Assert.Equal("1\n\n用户ID:U1", users.GetChild(0).GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void EachReadClosesItsConnections()
    {
        var manager = Agent();
        // The driver's pool takes back a dropped connection once it is collected: no collection here.
        Assert.True(GC.TryStartNoGCRegion(100_000_000));
        var leaking = new[] { "GetQianBaoData", "GetAlipayData", "GetZhangDanData", "GetYongHuData", "CheckDLMode" }.Where(call =>
        {
            long before = Connections();
            // Each read method is called by name three times through SendMessage on the manager's
            // object.
            for (int i = 0; i < 3; i++) manager.SendMessage(call);
            // A call counts as leaking when more than one new session stays open after its three
            // calls, so up to one open session is allowed.
            return Connections() - before > 1;
        }).ToList();
        GC.EndNoGCRegion();
        Assert.Empty(leaking);
    }

    [Fact]
    public void TiXianBtnEventAsksForWithdrawal()
    {
        var manager = Agent();
        Sql($"INSERT INTO `{code}_提现表` (code, balance) VALUES (@p0, 8)", code);
        manager.DLSBtnEvent();
        manager.TiXianBtnEvent();
        // The whole balance of 8 is asked for, so the wallet shows 0.00. The first withdrawal row
        // is marked 申请提现 and its time holds 8 to 14 digits.
        Assert.Equal("账户余额(元):0.00", manager.qianbaoText.text);
        Assert.Equal("申请提现", Sql($"SELECT state FROM `{code}_提现表` WHERE id = 1"));
        Assert.Matches(new Regex(@"^\d{8,14}$"), (string)Sql($"SELECT `time` FROM `{code}_提现表` WHERE id = 1"));
    }

    [Fact]
    public void CheckReviewModeHandsTheSwitchToEnterScene()
    {
        // On iPhone with FirstOpen TRUE, the switch in 审核开关 decides the screen: OFF keeps the
        // activation group shown, and ON moves to the main scene.
        Application.platform = RuntimePlatform.IPhonePlayer;
        PlayerPrefs.SetString("FirstOpen", "TRUE");
        Sql("DELETE FROM 审核开关");
        Sql("INSERT INTO 审核开关 (state) VALUES ('OFF')");
        Scenes.Loading();
        Frames(2);
        var read = UnityEngine.Object.FindObjectOfType<Read>();
        read.CheckReviewMode();
        Frames(2);
        Assert.True(UnityEngine.Object.FindObjectOfType<Loadings>().activeGroup.activeSelf);

        Sql("UPDATE 审核开关 SET state = 'ON'");
        read.CheckReviewMode();
        Frames(2);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<HTTPManager>());
    }

    [Fact]
    public void WithoutServerOrTableEachLogsConnectionFailed()
    {
        var manager = Agent(false);
        var read = manager.GetComponent<Read>();
        manager.DLSBtnEvent();
        // The wallet is opened first, then the agent's three tables are dropped, so calls that
        // need them fail against the real host.
        Sql($"DROP TABLE `{code}_提现表`, `{code}_分润订单表`, `{code}_代理商名下用户表`");
        long connections = Connections();
        foreach (var host in new[] { read.host, "127.0.0.2" })
        {
            read.host = host;
            int before = Regex.Matches(log.ToString(), "连接失败").Count;
            foreach (var call in new[] { "GetQianBaoData", "TixianUpdateData", "GetZhangDanData", "GetYongHuData", "CheckDLMode", "CheckReviewMode", "GetAlipayData" })
                manager.SendMessage(call);
            int failed = Regex.Matches(log.ToString(), "连接失败").Count - before;
            Assert.Equal(host == "127.0.0.2" ? 7 : 4, failed);
        }
        // Failed reads may leave at most one session open between them, and no exception text may
        // reach the log, so every failure must be caught and logged.
        Assert.True(Connections() - connections <= 1, "a failed read left its connection open");
        Assert.DoesNotContain("Exception:", log.ToString());
    }
}
