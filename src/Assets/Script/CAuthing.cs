/*
 * Drives the sign-up, login and nickname-change panels against the NCMB backend. On start it shows
 * the sign-up or login panel depending on whether an id is stored in PlayerPrefs. It then fetches
 * the server's version index, retrying until a fourth failure switches to offline mode. Input
 * fields and their backgrounds, placeholders and warnings share arrays in which sign-up boxes use
 * slots 0 to 2 and login boxes start at offset 3, so _curauthIndex picks the offset and must be
 * set before a box is selected. A successful login or sign-up copies the id, name, record and
 * score history into Config and PlayerPrefs.
 */
using NCMB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class CAuthing : MonoBehaviour
{
    /// <summary>
    /// Mode of the panel; its values also index m_textWarning, with 0 for sign-up and 1 for login.
    /// </summary>
    enum authIndex { auth, login, nicknamechange, max }

    [SerializeField] [Header("Auth")]
    GameObject m_AuthBox;
    [SerializeField] Text[] m_textCheck;
    [SerializeField] [Header("Login")]
    GameObject m_LoginBox;
    /// <summary>
    /// Slots 0 to 2 are the sign-up id, password and nickname, and slots 3 and 4 are the login id
    /// and password; for example the login password is (int)boxIndex.password + 3 = 4.
    /// </summary>
    [SerializeField] [Header("Auth & Login")] Text[] m_textInput;
    [SerializeField] InputField[] m_inputFiledPC;
    [SerializeField] Image[] m_imageBg;
    [SerializeField] Text[] m_textWarning;
    [SerializeField] GameObject[] m_emptyText;

    [SerializeField] [Header("nickname change")]
    GameObject m_NicknameChangeBox;
    [SerializeField] Text m_textNicknameChange;
    [SerializeField] InputField m_textNicknameChange_pc;
    bool m_isNicknameChange;
    [SerializeField] GameObject m_okPanel;

    [SerializeField] [Header("etc")]
    CKeyboard m_keyboard;
    [SerializeField] Text m_textNotice;
    [SerializeField] Text m_textTitle;
    [SerializeField] GameObject m_objTelvivanBox;
    [SerializeField] GameObject m_objDonateBox;
    [SerializeField] GameObject m_upgradeBox_Pc;
    [SerializeField] Color[] m_btnColor;                  // 0: not select, 1: select, 2: text not clear, 3: cross color

    /// <summary>
    /// Which input box has focus; none (-1) means no box is highlighted.
    /// </summary>
    enum boxIndex { none=-1, id, password, nickname, max }
    boxIndex _curBoxIndex = boxIndex.none;
    int m_nReloginCount;
    authIndex _curauthIndex;
    /// <summary>
    /// Number of failed ServerData queries so far; the fourth failure stops retrying.
    /// </summary>
    int _getserverdatacount;

    void Start()
    {
        GetServerData();
    }

    void GetServerData()
    {
        // An empty stored id means this device has not signed up yet, so the sign-up panel is
        // shown instead of login.
        if (PlayerPrefs.GetString(ppIndex.id.ToString()).Length == 0)
        {
            SetShowAuthOpen();
        }
        else
        {
            SetShowLoginOpen();
        }

        NCMBQuery<NCMBObject> query = new NCMBQuery<NCMBObject>(nsIndex.ServerData.ToString());
        query.Find((List<NCMBObject> list, NCMBException e) =>
        {
            if (e == null)
            {
                // Only the first ServerData record is read; its VersionIndex later decides in
                // LoginAsync whether a user's stored record and history are kept or reset.
                Config.inst._versionIndex = int.Parse(list[0][nsIndex.VersionIndex.ToString()].ToString());
                if(Config.inst.m_isTelvivan)
                {
                    // When Config.inst.m_isTelvivan is set, local prefs are wiped and a fixed demo
                    // account is logged in, with the sign-up panel hidden.
                    PlayerPrefs.DeleteAll();
                    Config.inst.m_playerInfo.userName = "demouser";
                    LoginAsync("demouser", "PASSWORD_PLACEHOLDER");
                    m_AuthBox.SetActive(false);
                    m_textNotice.text = "Loging";
                }
            }
            else
            {
                // Each failure re-runs the whole method, which shows the sign-up or login panel
                // again. On the fourth failure it switches to offline mode, and SetShowLoginOpen
                // then enters the game without the server.
                _getserverdatacount++;
                if (_getserverdatacount == 4)
                {
                    Config.inst.m_isServerConnect = false; // dev
                    SetShowLoginOpen();
                }
                else
                    GetServerData();
            }
        });
    }

    void SetShowLoginOpen()
    {
        // Focus is cleared while the old mode's offset still applies, so the previous panel's box
        // is restored before the offset switches to 3.
        m_textWarning[1].text = string.Empty;
        onSelectBox((int)boxIndex.none);
        _curauthIndex = authIndex.login;
        onSelectBox((int)boxIndex.id);
        m_textNotice.text = "Loging...";        

        // Online, a stored id is copied into the login fields at full opacity with their
        // placeholders hidden; offline, the panel closes and Config.Login runs directly.
        if (Config.inst.m_isServerConnect)
        {
            string id = PlayerPrefs.GetString(ppIndex.id.ToString());
            string pw = PlayerPrefs.GetString(ppIndex.password.ToString());

            if (id.Length > 0)
            {
                m_LoginBox.SetActive(true);
                m_textInput[(int)boxIndex.id + 3].text = id;
                m_textInput[(int)boxIndex.password + 3].text = pw;

                Color clr = m_textInput[(int)boxIndex.id + 3].color;
                clr.a = 1;
                m_textInput[(int)boxIndex.id + 3].color = clr;
                m_textInput[(int)boxIndex.password + 3].color = clr;
                m_emptyText[(int)boxIndex.id + 3].SetActive(false);
                m_emptyText[(int)boxIndex.password + 3].SetActive(false);
            }
        }
        else
        {
            Config.inst.m_textSeasonIndex.text = "server not connect";
            gameObject.SetActive(false);
            Config.inst.Login();
        }
    }

    /// <summary>
    /// Moves focus between boxes; reselecting the current box does nothing. The old box shows its
    /// placeholder again if empty, otherwise full-opacity text, and its background returns to
    /// m_btnColor[0]. The new box gets m_btnColor[1], becomes the keyboard's target and is dimmed
    /// to half alpha with m_isFirst set.
    /// </summary>
    public void onSelectBox(int _index)
    {
        boxIndex index = (boxIndex)_index;
        if (index == _curBoxIndex)
            return;

        Color clr = m_textInput[(int)boxIndex.id].color; 
        // Offset 0 in sign-up mode and 3 otherwise, including nickname-change mode.
        int nSetIndex = _curauthIndex == authIndex.auth ? 0 : 3;
        if (_curBoxIndex != boxIndex.none)
        {
            int nPrevIndex = (int)_curBoxIndex + nSetIndex;
            m_emptyText[nPrevIndex].SetActive(m_textInput[nPrevIndex].text.Length == 0 ? true : false);
            if (m_textInput[nPrevIndex].text.Length > 0)
            {
                clr.a = 1;
                m_textInput[nPrevIndex].color = clr;
            }
            m_imageBg[nPrevIndex].color = m_btnColor[0];
        }

        _curBoxIndex = index;

        // Passing -1 only clears focus, so it must return before the arrays are indexed.
        if (_index == -1)   
            return;

        m_imageBg[_index + nSetIndex].color = m_btnColor[1];
        m_keyboard.m_textKeyboard = m_textInput[_index + nSetIndex];

        clr.a = 0.5f;
        m_keyboard.m_textKeyboard.color = clr;
        m_keyboard.m_isFirst = true;
    }

    public void onLogin()
    {
        LoginAsync(m_textInput[(int)boxIndex.id + 3].text, m_textInput[(int)boxIndex.password + 3].text);
    }

    /// <summary>
    /// Offline it only sets dev mode and returns, and no callback runs.
    /// </summary>
    void LoginAsync(string _id, string _password)
    {
        if(!Config.inst.m_isServerConnect)
        {
            Config.inst.m_isDev = true;
            return;
        }

        NCMBUser.LogInAsync(_id, _password, (NCMBException e) =>
        {
            if (e == null)
            {
                Config.inst.m_playerInfo.userName = _id;
                Config.inst.setPlayerPrefs(ppIndex.id, _id);
                // The stored password is cleared after each successful login, so the login field
                // is later filled with an empty string.
                Config.inst.setPlayerPrefs(ppIndex.password, string.Empty);
                Config.inst.setPlayerPrefs(ppIndex.playerName, NCMBUser.CurrentUser[nsIndex.PlayerName.ToString()].ToString());

                int version = int.Parse(NCMBUser.CurrentUser[nsIndex.VersionIndex.ToString()].ToString());
                // If the user's saved version matches the server's, the record and 10 history
                // entries are loaded. On a mismatch the server copy is reset to the local history,
                // the current version and a record of -1.
                if (version == Config.inst._versionIndex)
                {
                    Config.inst.setPlayerPrefs(ppIndex.record, int.Parse(NCMBUser.CurrentUser[nsIndex.Record.ToString()].ToString()));
                    // Assumes History holds at least 10 entries, as sign-up creates.
                    ArrayList scoreHistory = (ArrayList)NCMBUser.CurrentUser[nsIndex.History.ToString()];
                    for (int nCount = 0; nCount < 10; nCount++)
                    {
                        Config.inst.m_playerInfo.scoreHistory[nCount] = int.Parse(scoreHistory[nCount].ToString());
                    }
                }
                else
                {
                    NCMBUser.CurrentUser[nsIndex.History.ToString()] = Config.inst.m_playerInfo.scoreHistory;
                    NCMBUser.CurrentUser[nsIndex.VersionIndex.ToString()] = Config.inst._versionIndex;
                    NCMBUser.CurrentUser[nsIndex.Record.ToString()] = -1;
                    NCMBUser.CurrentUser.Save();
                    Config.inst.setPlayerPrefs(ppIndex.record, -1);
                }

                onSelectBox((int)boxIndex.none);

                Config.inst.Login();
                Config.inst.m_textSeasonIndex.text = NCMBUser.CurrentUser[nsIndex.GiftCode.ToString()].ToString();

                // _curauthIndex is login here, so this resets slot 4, the login password, to the
                // unselected colour m_btnColor[0].
                m_imageBg[(int)_curauthIndex + 3].color = m_btnColor[(int)authIndex.auth];
                m_LoginBox.SetActive(false);
                gameObject.SetActive(false);
            }
            else
            {
                m_textWarning[(int)authIndex.login].text = e.ErrorMessage;
            }
        });
    }

    public void SetShowAuthOpen()
    {
        m_textWarning[(int)authIndex.auth].text = string.Empty;


        // Clears the three sign-up fields and shows their placeholders.
        for (int nCount = 0; nCount < 3; nCount++)
        {
            m_textInput[nCount].text = string.Empty;
            m_emptyText[nCount].SetActive(true);
        }
        // Focus is cleared before the switch to sign-up mode, so the previous login box is
        // restored using offset 3.
        onSelectBox((int)boxIndex.none);

        _curauthIndex = authIndex.auth;

        m_LoginBox.SetActive(false);
        m_AuthBox.SetActive(true);
        onSelectBox((int)boxIndex.id);
    }

    /// <summary>
    /// Requires at least 5, 4 and 3 letters for the id, password and nickname, stopping at the
    /// first failure with a warning. It then creates the user with an email built from the id, an
    /// empty gift code, a record of -1, ten -1 history slots and the current server version.
    /// </summary>
    public void onSighUp()
    {
        int nminimumNum = 5;
        if (m_textInput[(int)boxIndex.id].text.Length < nminimumNum)
        {
            m_textWarning[(int)authIndex.auth].text = "id is too short\nmore 5 letters";
            return;
        }

        nminimumNum = 4;
        if (m_textInput[(int)boxIndex.password].text.Length < nminimumNum)
        {
            m_textWarning[(int)authIndex.auth].text = "password is too short\nmore 4 letters";
            return;
        }

        nminimumNum = 3;
        if (m_textInput[(int)boxIndex.nickname].text.Length < nminimumNum)
        {
            m_textWarning[(int)authIndex.auth].text = "nickname is too short\nmore 3 letters";
            return;
        }

        string id = m_textInput[(int)boxIndex.id].text;
        string password = m_textInput[(int)boxIndex.password].text;
        string playername = m_textInput[(int)boxIndex.nickname].text;
        NCMBUser user = new NCMBUser();
        user.UserName = id;
        user.Password = password;
        user.Email = id + "@aaa.com";
        user.Add(nsIndex.PlayerName.ToString(), playername);
        user.Add(nsIndex.GiftCode.ToString(), string.Empty);
        user.Add(nsIndex.Record.ToString(), -1);
        user.Add(nsIndex.History.ToString(), new int[10] { -1, -1, -1, -1, -1, -1, -1, -1, -1, -1} );
        user.Add(nsIndex.VersionIndex.ToString(), Config.inst._versionIndex);
        user.SignUpAsync((NCMBException e) =>
        {
            if (e == null)
            {
                Config.inst.setPlayerPrefs(ppIndex.id, id);
                Config.inst.setPlayerPrefs(ppIndex.password, string.Empty);
                Config.inst.setPlayerPrefs(ppIndex.playerName, playername);
                Config.inst.setPlayerPrefs(ppIndex.record, -1);
                // onBackLogin fills the login password from PlayerPrefs, which was just set empty,
                // so the typed password is written afterwards to allow an immediate login.
                onBackLogin();
                m_textInput[(int)boxIndex.password + 3].text = password;
            }
            else
            {
                m_textWarning[(int)authIndex.auth].text = e.ErrorMessage;
            }
        });
    }

    public void onBackLogin()
    {
        m_AuthBox.SetActive(false);
        m_LoginBox.SetActive(true);
        onSelectBox((int)boxIndex.none);
        SetShowLoginOpen();
    }

    /// <summary>
    /// Hides the current box's placeholder; it must only be called while a box is selected, since
    /// boxIndex.none would give index -1 in sign-up mode.
    /// </summary>
    public void SetKeyinputFirst()
    {
        int nAuthIndex = _curauthIndex == authIndex.auth ? 0 : 3;
        m_emptyText[(int)_curBoxIndex + nAuthIndex].SetActive(false);
    }

    private void Update()
    {
        // Thresholds match onSighUp's minimums: an id of 5 letters has Length > 4 and gets
        // m_btnColor[2], while 4 letters gets m_btnColor[3].
        if(_curauthIndex == authIndex.auth)
        {
            m_textCheck[(int)boxIndex.id].color = m_btnColor[m_textInput[(int)boxIndex.id].text.Length > 4 ? 2 : 3];
            m_textCheck[(int)boxIndex.password].color = m_btnColor[m_textInput[(int)boxIndex.password].text.Length > 3 ? 2 : 3];
            m_textCheck[(int)boxIndex.nickname].color = m_btnColor[m_textInput[(int)boxIndex.nickname].text.Length > 2 ? 2 : 3];
        }
        else if(_curauthIndex == authIndex.nicknamechange)
        {
            // While the nickname is being changed, the OK panel is forced hidden every frame.
            m_okPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the panel prefilled with the current player name at half alpha, making that text the
    /// keyboard's target with m_isFirst set, as onSelectBox does.
    /// </summary>
    public void SetShowNicknameChange()
    {
        _curauthIndex = authIndex.nicknamechange;
        gameObject.SetActive(true);
        m_NicknameChangeBox.SetActive(true);
        m_textNicknameChange.text = Config.inst.m_playerInfo.playerName;
        Color clr = m_textNicknameChange.color;
        clr.a = 0.5f;
        m_textNicknameChange.color = clr;
        m_keyboard.m_isFirst = true;
        m_keyboard.m_textKeyboard = m_textNicknameChange;
    }

    /// <summary>
    /// Closes the panel and restores the game buttons first, so an unchanged name simply returns.
    /// Otherwise the name is updated locally and in PlayerPrefs, and also on the user record and in
    /// PlayerData when online and not in dev mode.
    /// </summary>
    public void SetNickname()
    {
        gameObject.SetActive(false);
        Config.inst.m_cMain.m_GameButtonBox.SetActive(true);
        if (Config.inst.m_playerInfo.playerName == m_textNicknameChange.text)
            return;

        string prevName = Config.inst.m_playerInfo.playerName;
        Config.inst.SetPlayerName(m_textNicknameChange.text);
        Config.inst.setPlayerPrefs(ppIndex.playerName, m_textNicknameChange.text);
        if (!Config.inst.m_isDev && Config.inst.m_isServerConnect)
        {
            NCMBUser.CurrentUser[nsIndex.PlayerName.ToString()] = m_textNicknameChange.text;
            NCMBUser.CurrentUser.Save();
            playerDataNicknameChange(prevName);
        }
        
    }

    /// <summary>
    /// Finds the PlayerData rows for this userName, renames only the first match and shows a
    /// notice. An empty list does nothing, and any query error re-runs the query with no limit.
    /// </summary>
    void playerDataNicknameChange(string _prevName)
    {
        NCMBQuery<NCMBObject> query = new NCMBQuery<NCMBObject>(nsIndex.PlayerData.ToString());
        query.WhereEqualTo(nsIndex.userName.ToString(), Config.inst.m_playerInfo.userName);
        query.Find((List<NCMBObject> list, NCMBException e) =>
        {
            if (e == null)
            {
                if (list.Count > 0)
                {
                    list[0][nsIndex.PlayerName.ToString()] = Config.inst.m_playerInfo.playerName;
                    list[0].Save();
                    Config.inst.m_cNotice.StartNotice(noticeIndex.MSG_RESET_NICKNAME, 2.0f);
                }
            }
            else
            {
                playerDataNicknameChange(_prevName);
            }
        });
    }
}
