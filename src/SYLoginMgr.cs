/*
 * Handles login, registration, logout and payment against a remote user service, and keeps
 * credentials in PlayerPrefs between sessions. StartLogin checks the stored mode and credentials,
 * then either logs in straight away or shows the login UI. Register and login results go to the
 * listener last set by StartLogin or StartPay, so one of those must run first. A successful
 * register or login stores the user ID that StartPay later reports with each payment result.
 */
using UnityEngine;
using System.Collections;
using System;

public class SYLoginMgr
{
    /// <summary>
    /// Created eagerly and shared, so every caller sees the same listener and user ID.
    /// </summary>
    private static SYLoginMgr _instance = new SYLoginMgr();

    /// <summary>
    /// Set only when a register or login succeeds; until then StartPay reports null.
    /// </summary>
    private string m_userID;
    private ISyPlatformListener m_listener;

    public static SYLoginMgr instance
    {
        get { return _instance; }
    }

    public void StartLogin(ISyPlatformListener listener)
    {
        m_listener = listener;
        string username = PlayerPrefs.GetString("username");
        string password = PlayerPrefs.GetString("password");
        string login_mode = PlayerPrefs.GetString("login_mode");
        // A guest entry with a missing credential falls back to the UI. For example, username
        // "abc" with an empty password clears the mode.
        if (login_mode == "guest")
        {
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                login_mode = string.Empty;
            } 
        }

        // Only guest mode logs in automatically; any other stored mode, including empty, shows the
        // UI.
        if (login_mode == "guest")
        {
            SYRequestLogin(username, password);
        }
        else
        {
            UIQuavenorLogin.Show();
        }
    }

    /// <summary>
    /// Clearing all three keys makes the next StartLogin show the UI. The cached user ID is left as
    /// it is.
    /// </summary>
    public IEnumerator Logout()
    {
        PlayerPrefs.SetString("username", String.Empty);
        PlayerPrefs.SetString("password", String.Empty);
        PlayerPrefs.SetString("login_mode", String.Empty);
        yield return null;
    }

    public void SYRequestRegister(string username, string password,  string login_mode)
    {
        JsonTree jt = JsonTree.Create("username", username, "password", password, "login_mode", login_mode);
        GlobalManager.requestMgr.Request("quavenorUserMgr/register", jt, (url, req, err, res) =>
        {

            if (err == "ok")
            {
                string userID = res.GetString("userID");
                string token = res.GetString("token");
                // For guest registration, the server-made credentials replace the ones passed in,
                // so they can be reused by StartLogin.
                if (login_mode == "guest")
                {
                    username = res.GetString("username");
                    password = res.GetString("password");
                }
                PlayerPrefs.SetString("username", username);
                // Only a guest account's password (made by the server) is kept, for StartLogin; a
                // player's own password is not stored on the device.
                PlayerPrefs.SetString("password", login_mode == "guest" ? password : String.Empty);
                PlayerPrefs.SetString("login_mode", login_mode);
                m_userID = userID;
                m_listener.OnLoginReturn("ok", userID, token);
            }                       
            else
            {
                m_listener.OnLoginReturn(err, "", "");
            }            
        }, true, true);
    }

    public void SYRequestLogin(string username, string password)
    {
        JsonTree jt = JsonTree.Create("username", username, "password", password);
        GlobalManager.requestMgr.Request("quavenorUserMgr/login", jt, (url, req, err, res) =>
        {
            if (err == "ok")
            {
                string userID = res.GetString("userID");
                string token = res.GetString("token");
                m_userID = userID;                
                // The listener is told before the credentials are saved. The stored login_mode is
                // read, not changed.
                m_listener.OnLoginReturn(err, userID, token);
                PlayerPrefs.SetString("username", username);
                PlayerPrefs.SetString("password", PlayerPrefs.GetString("login_mode") == "guest" ? password : String.Empty);
            }
            else
            {
                m_listener.OnLoginReturn(err, "", "");
            }

        }, true, true);
    }

    public void StartPay(JsonTree msg, ISyPlatformListener listener)
    {
        m_listener = listener;
        GlobalManager.requestMgr.Request("quavenorUserMgr/pay", msg, (url, req, error, res) =>
        {
            // Called for every outcome, passing the error string through with the cached user ID.
            m_listener.OnPayReturn(m_userID, error);
        }, true, true);
    }
}
