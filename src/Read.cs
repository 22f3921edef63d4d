/*
 * Queries a MySQL database, opening a new connection for each call from Inspector fields. Most
 * queries target tables named after the saved GCode plus a suffix. Results go into HTTPManager
 * statics, into OrderItem prefabs under named UI containers, or to other components via
 * SendMessage. Each public method catches any exception, logs it and closes the connection in
 * finally, so a failure leaves whatever was done up to that point. GetQianBaoData chains into
 * GetAlipayData after closing its own connection.
 */
using System;
using UnityEngine;
using MySql.Data.MySqlClient;

public class Read : MonoBehaviour
{
    public string host;
    public string database;
    public string user;
    public string password;
    public string charset;
    public string query;
    public bool pooling = true;

    private string connectionString;
    /// <summary>
    /// con, cmd and rdr are replaced on every call; each query method gets con by calling
    /// OpenConnection first.
    /// </summary>
    private MySqlConnection con;
    private MySqlCommand cmd;
    private MySqlDataReader rdr;

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// Overwrites con with a newly opened connection built from the current Inspector values.
    /// </summary>
    void OpenConnection()
    {
        connectionString = "Server=" + host + ";Database=" + database + ";User=" + user + ";Password=" + password + ";Charset= " + charset + ";";
        con = new MySqlConnection(connectionString);
        con.Open();
    }

    //以动态码为前缀的表名
    string CodeTable(string suffix)
    {
        // PlayerPrefs.GetString returns an empty string when GCode is unsaved, leaving just the
        // suffix. Backticks are doubled so the name stays one MySQL identifier; e.g. AB12CD34 and
        // _x give `AB12CD34_x`.
        string name = PlayerPrefs.GetString("GCode") + suffix;
        return "`" + name.Replace("`", "``") + "`";
    }

    public void GetQianBaoData()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM " + CodeTable("_提现表");
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            while (rdr.Read())
            {
                // Each row overwrites balance, so the last row's fourth column wins. The unboxing
                // cast needs that column to arrive as a float; anything else throws into the
                // catch, and GetAlipayData is then skipped.
                HTTPManager.balance = (float)rdr[3];
            }
            rdr.Close();
            // Closed before GetAlipayData opens a new connection into the same field, which that
            // method's own finally then closes.
            con.Close();
            GetAlipayData();
        }
        catch (Exception)
        {
            Debug.Log("连接失败");
        }
        finally
        {
            con?.Close();
        }
    }

    public void GetAlipayData()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM 代理商表";
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            while (rdr.Read())
            {
                Debug.Log(rdr[0]?.ToString() + "--" + rdr[1]?.ToString() + "--" + rdr[2]?.ToString() + "--" + rdr[3]?.ToString() + "--" + rdr[4]?.ToString());
                string gcode = PlayerPrefs.GetString("GCode");
                print(gcode);
                // The second column is matched against the saved GCode, both trimmed; the last
                // matching row sets alipayInfo from the fifth column.
                if (rdr[1].ToString().Trim() == gcode.Trim())
                {
                    HTTPManager.alipayInfo = rdr[4].ToString();
                }
            }
            rdr.Close();
        }
        catch (Exception)
        {
            Debug.Log("连接失败");
        }
        finally
        {
            con?.Close();
        }
    }

    public void TixianUpdateData()
    {
        try
        {
            OpenConnection();
            DateTime now = DateTime.Now;
            // Fourteen digits: a four-digit year, then month, day, hour, minute and second, each
            // zero-padded to two.
            string time = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            // Only the row with id 1 changes. The time is passed as a parameter, while the table
            // name comes from CodeTable.
            string sql = "UPDATE " + CodeTable("_提现表") + " SET `time`=@time, state='申请提现' WHERE id = 1";
            cmd = new MySqlCommand(sql, con);
            cmd.Parameters.AddWithValue("@time", time);
            cmd.CommandTimeout = 10;
            cmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
            Debug.Log("连接失败");
        }
        finally
        {
            con?.Close();
        }
    }

    public void GetZhangDanData()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM " + CodeTable("_分润订单表");
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            // Old items are cleared first. Destroy takes effect at the end of the frame, so
            // looping by index over childCount still reaches every child.
            GameObject content = GameObject.Find("ZhangDanContent");
            for (int i = 0; i < content.transform.childCount; i++)
            {
                Destroy(content.transform.GetChild(i).gameObject);
            }
            while (rdr.Read())
            {
                Debug.Log(rdr[0]?.ToString() + "--" + rdr[1]?.ToString() + "--" + rdr[2]?.ToString() + "--" + rdr[3]?.ToString() + "--" + rdr[4]?.ToString());
                print(PlayerPrefs.GetString("GCode"));
                // One OrderItem prefab is made per row under ZhangDanContent. SendMessage calls
                // InitZhangDan on it with columns 1 to 5 joined by blank lines, so the table needs
                // at least six columns.
                GameObject item = (GameObject)Instantiate(Resources.Load("OrderItem"), GameObject.Find("ZhangDanContent").transform);
                item.SendMessage("InitZhangDan", rdr[1].ToString() + "\n\n用户ID:" + rdr[2].ToString() + "\n\n订单金额:" + rdr[3].ToString() + "\n\n获得分润:" + rdr[4].ToString() + "\n\n作品名称:" + rdr[5].ToString());
            }
            rdr.Close();
        }
        catch (Exception e)
        {
            Debug.Log("连接失败" + e.Message);
        }
        finally
        {
            con?.Close();
        }
    }

    public void GetYongHuData()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM " + CodeTable("_代理商名下用户表");
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            GameObject content = GameObject.Find("YongHuContent");
            for (int i = 0; i < content.transform.childCount; i++)
            {
                Destroy(content.transform.GetChild(i).gameObject);
            }
            while (rdr.Read())
            {
                print(PlayerPrefs.GetString("GCode"));
                GameObject item = (GameObject)Instantiate(Resources.Load("OrderItem"), GameObject.Find("YongHuContent").transform);
                // Same prefab and receiver as GetZhangDanData, here showing only the first two
                // columns.
                item.SendMessage("InitZhangDan", rdr[0].ToString() + "\n\n用户ID:" + rdr[1].ToString());
            }
            rdr.Close();
        }
        catch (Exception e)
        {
            Debug.Log("连接失败" + e.Message);
        }
        finally
        {
            con?.Close();
        }
    }

    public void CheckDLMode()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM 代理商表";
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            while (rdr.Read())
            {
                string gcode = PlayerPrefs.GetString("GCode");
                if (rdr[1].ToString().Trim() == gcode.Trim())
                {
                    // Scaling DLSBtn up marks a match for the saved GCode in the second column;
                    // nothing here scales it back down.
                    GameObject.Find("DLSBtn").transform.localScale = new Vector3(1.68f, 1.68f, 1.68f);
                }
            }
            rdr.Close();
        }
        catch (Exception)
        {
            Debug.Log("连接失败");
        }
        finally
        {
            con?.Close();
        }
    }

    public void CheckReviewMode()
    {
        try
        {
            OpenConnection();
            string sql = "SELECT * FROM 审核开关";
            cmd = new MySqlCommand(sql, con);
            cmd.CommandTimeout = 10;
            rdr = cmd.ExecuteReader();
            Debug.Log(rdr.VisibleFieldCount);
            while (rdr.Read())
            {
                print(rdr[1].ToString().Trim());
                // SendMessage targets only this GameObject, so EnterScene runs when a Loadings
                // component sits on the same object. Every row triggers it, each with its own
                // trimmed second column.
                SendMessage("EnterScene", rdr[1].ToString().Trim());
            }
            rdr.Close();
        }
        catch (Exception)
        {
            Debug.Log("连接失败");
        }
        finally
        {
            con?.Close();
        }
    }
}
