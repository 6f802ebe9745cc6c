/*
 * Acts as the scene-wide singleton that other scripts reach through Config.inst; it holds player
 * state and the sound, ad and ranking logic. Login loads the stored name, record and play count
 * from PlayerPrefs and then hands control to the main controller. After each game, SaveRecord
 * updates the local record, shifts the score history, recomputes the average point and pushes the
 * record and history to the NCMB user; once ten scores exist it also updates or creates the
 * player's PlayerData row. LoadRanking reads PlayerData to fill the ranking panel. The dev flag
 * turns off PlayerPrefs writes, saving and ranking loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using NCMB;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

public class Config : MonoBehaviour
{
    static Config Instance;
    [Header("dev")]
    public bool m_isDev = true, m_isTelvivan, m_isServerConnect, m_isImmortal;
    /// <summary>
    /// scoreHistory holds ten scores with slot 0 the newest and -1 marking an empty slot; point is
    /// the integer average of those scores.
    /// </summary>
    public struct strPlayerInfo {
        public string userName, playerName;
        public int record, score;
        public int[] scoreHistory;
        public int point, ranking;
    }
    /// <summary>
    /// A struct field, so its members are updated in place through Config.inst.m_playerInfo.
    /// </summary>
    public strPlayerInfo m_playerInfo = new strPlayerInfo();

    [Header("Config")]
    public RectTransform m_rtArea;
    [Header("Audio"), SerializeField] AudioSource m_audioBgm;
    [SerializeField] AudioSource m_audioEffect;
    [SerializeField] AudioClip[] m_audioClipEffect;
    [Header("Option"), SerializeField] Button m_btnMute;
    [SerializeField] Sprite[] m_sprMute;

    [HideInInspector] public bool m_isMute { get; set; }
    [HideInInspector] public bool m_isNoticeShow { get; set; }
    public Color[] m_arrColor;
    [HideInInspector] public bool m_isLoadUserData { get; set; }
    [HideInInspector] public bool m_isLogin { get; set; }

    [Header("Script")]
    public CMainNetwork m_cMain;
    public CRankingScroll m_cRankingScroll;
    public CNoticeManager m_cNotice;

    [Header("Text"), Header("Object")]
    [SerializeField] Text m_textRecord;
    [SerializeField] Text m_textScore;
    [SerializeField] Text m_textPlayerName;
    public Text m_textSeasonIndex;
    public Color[] m_arrColorMedal;
    [HideInInspector] public int m_nBonus { get; set; }

    /// <summary>
    /// Set in Awake, by the first instance only.
    /// </summary>
    public static Config inst { get { return Instance; } }
    public CItemRegen _itemRegen { get { return m_cMain.m_cItemRegen; } }
    public CPlayerNetwork _player { get { return m_cMain.m_cPlayer; } }
    [HideInInspector] public string _giftCode { get; set; }
    [HideInInspector] public int _versionIndex { get; set; }

    /// <summary>
    /// Stays false until the first ranking load, which lets that load skip the five-second
    /// throttle.
    /// </summary>
    bool m_isFirstOpenRankingBox;
    /// <summary>
    /// Time of the last skip, stored as a DateTime string; empty when no skip is pending.
    /// </summary>
    string m_strSkipDate;

    float m_fRankingLoadTime;
    /// <summary>
    /// Games counted toward showing an ad; the count is saved in PlayerPrefs and reset only when an
    /// ad finishes.
    /// </summary>
    int m_nPlayCount;
    ShowOptions m_showoptions;

    void Awake() {
        if (m_isTelvivan)
            PlayerPrefs.DeleteAll();
        
        // Runs fullscreen at 480 by 853.
        Screen.SetResolution(480, 853, true);
        if (Instance == null) Instance = this;
        // Ten empty slots.
        m_playerInfo.scoreHistory = new int[] {-1,-1,-1,-1,-1,-1,-1,-1,-1,-1};
    }

    public void Login() {
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");
        m_showoptions = new ShowOptions();
        m_showoptions.resultCallback = OnAdsShowResultCallback;
        m_isLogin = true;
        // PlayerPrefs returns 0 or an empty string for keys that were never saved.
        SetPlayerName(PlayerPrefs.GetString(ppIndex.playerName.ToString()));
        m_playerInfo.record = PlayerPrefs.GetInt(ppIndex.record.ToString());
        // GetPoint returns -1 while the history is empty.
        m_playerInfo.point = GetPoint();
        // Shows the newest stored score as the current score when one exists.
        if (m_playerInfo.scoreHistory[0] > -1)
            SetPlayerScore(m_playerInfo.scoreHistory[0]);

        m_strSkipDate = PlayerPrefs.GetString(ppIndex.skipAD.ToString());
        m_nPlayCount = PlayerPrefs.GetInt(ppIndex.playcount.ToString());
        SetRecordText();
        m_cMain.mainLogin();
    }

    public void soundPlayBgm(bool _isPlay) {
        // Mute blocks starting the background music but still lets it be stopped.
        if (m_isMute && _isPlay)
            return;

        if (_isPlay)
            m_audioBgm.Play();
        else
            m_audioBgm.Stop();
    }
    public void soundPlay(effectSound _index, bool _isPlay = true) {
        if (m_isMute)
            return;

        if (_isPlay) {
            // Attack picks one of the first three effect clips at random. Every other effect uses
            // its enum value as the clip index, so the clip array order must follow effectSound.
            m_audioEffect.clip = m_audioClipEffect[_index == effectSound.attack 
                ? UnityEngine.Random.Range(0, 3) : (int)_index];
            m_audioEffect.Play();
        }
            
        else
            m_audioEffect.Stop();
    }

    // 데이터 저장 부분 ㄱㄱ //
    public void SaveRecord() {
        // Nothing is recorded locally or on the server in dev mode or without a server connection.
        if (m_isDev || !m_isServerConnect)
            return;

        if (m_playerInfo.score > m_playerInfo.record) {
            setPlayerPrefs(ppIndex.record, m_playerInfo.score);
            m_playerInfo.record = m_playerInfo.score;
        }

        SetScoreHistory();
        SetRecordText();
        SaveNCMBUserData();
        // The PlayerData row, which the ranking reads, is only written once ten scores exist.
        if (m_playerInfo.scoreHistory[9] != -1) {
            NCMBQuery<NCMBObject> q = new NCMBQuery<NCMBObject>(nsIndex.PlayerData.ToString());
            q.WhereEqualTo(nsIndex.userName.ToString(), m_playerInfo.userName);
            q.Find((List<NCMBObject> list, NCMBException e) =>
            {
                if (e != null)
                    return;

                if (list.Count > 0) {
                    list[0][nsIndex.VersionIndex.ToString()] = _versionIndex;
                    list[0][nsIndex.Record.ToString()] = m_playerInfo.record;
                    list[0][nsIndex.Point.ToString()] = m_playerInfo.point;
                    list[0].Save();
                } else  
                    CreatePlayerData();
            });
        }
    }
    /// <summary>
    /// Calls itself again whenever the save reports an error.
    /// </summary>
    void CreatePlayerData() {
        NCMBObject obj = new NCMBObject(nsIndex.PlayerData.ToString());
        obj[nsIndex.userName.ToString()] = m_playerInfo.userName;
        obj[nsIndex.PlayerName.ToString()] = m_playerInfo.playerName;
        obj[nsIndex.VersionIndex.ToString()] = _versionIndex;
        obj[nsIndex.Record.ToString()] = m_playerInfo.record;
        obj[nsIndex.Point.ToString()] = m_playerInfo.point;
        obj.SaveAsync((NCMBException ee) =>
        {
            if (ee != null)
                CreatePlayerData();
        });
    }
    void SaveNCMBUserData() {
        NCMBUser.CurrentUser[nsIndex.Record.ToString()] = m_playerInfo.record;
        // Stores the whole ten-slot array, empty slots included.
        NCMBUser.CurrentUser[nsIndex.History.ToString()] = m_playerInfo.scoreHistory;
        NCMBUser.CurrentUser.Save();
    }
    public void LoadRanking() {
        if (!m_isFirstOpenRankingBox) m_fRankingLoadTime = Time.time - 5; //첫번째 갱신은 바로 ㄱㄱ
        // Besides dev mode and offline mode, reopening the panel within five seconds of the last
        // load is ignored.
        if (m_isDev || !m_isServerConnect || Time.time - m_fRankingLoadTime < 5) {
            Debug.Log("너무 빨리 열었엉. 기다려 " + (Time.time - m_fRankingLoadTime));
            return;
        }

        m_isFirstOpenRankingBox = true;
        m_fRankingLoadTime = Time.time;
        NCMBQuery<NCMBObject> query;
        // The player's own rank is only fetched once ten scores exist. It equals the number of
        // same-version rows with a strictly higher point, so two higher rows give rank 2, shown as
        // "3".
        if (m_playerInfo.scoreHistory[9] > -1) {
            query = new NCMBQuery<NCMBObject>(nsIndex.PlayerData.ToString());
            query.WhereEqualTo(nsIndex.VersionIndex.ToString(), _versionIndex);
            query.WhereGreaterThan(nsIndex.Point.ToString(), m_playerInfo.point);
            query.AddDescendingOrder(nsIndex.Point.ToString());
            // Stays -1 if the query fails.
            m_playerInfo.ranking = -1;
            query.FindAsync((List<NCMBObject> list, NCMBException e) =>
            {
                if (e == null) {
                    m_playerInfo.ranking = list.Count;
                    m_cRankingScroll.m_PlayerRanking.text = string.Format("{0} {1}"
                        , (m_playerInfo.ranking + 1).ToString()
                        , m_playerInfo.ranking > 2 ? "" : m_playerInfo.ranking == 0 ? "st" 
                        : m_playerInfo.ranking == 1 ? "nd" : "th");
                }
            });
        }
        
        query = new NCMBQuery<NCMBObject>(nsIndex.PlayerData.ToString());
        query.WhereEqualTo(nsIndex.VersionIndex.ToString(), _versionIndex);
        // The sort key follows the panel's point/record toggle, and at most rankerMax rows come
        // back.
        query.AddDescendingOrder(m_cRankingScroll._isListPoint ? nsIndex.Point.ToString() : nsIndex.Record.ToString());
        query.Limit = (int)consts.rankerMax;
        query.FindAsync((List<NCMBObject> list, NCMBException e) =>
        {
            if (e == null) {
                m_cRankingScroll.m_textLoading.gameObject.SetActive(false);
                for (int i = 0; i < list.Count; i++) {
                    // Keeps the loop within the size of the row pool.
                    if (i == (int)consts.rankerMax)
                        break;
                    
                    m_cRankingScroll.addRanker(i, list[i][nsIndex.PlayerName.ToString()].ToString(),
                    int.Parse(list[i][nsIndex.Point.ToString()].ToString()), int.Parse(list[i][nsIndex.Record.ToString()].ToString()));
                }  
                // Hides pooled rows left over from a longer previous list.
                m_cRankingScroll.addRankerEnd(list.Count);
            }
        });
    }
    void OnDestroy() {
        // Logs the current user out when this object is destroyed; the callback ignores any error.
        NCMBUser.LogOutAsync((NCMBException e) =>
        {
        });
    }

    public void onButtonMute() {
        m_isMute = !m_isMute;
        // Saved as 1 or 0.
        setPlayerPrefs(ppIndex.mute, m_isMute ? 1 : 0);
        m_btnMute.image.sprite = m_sprMute[m_isMute ? 1 : 0];
        // Unmuting restarts the music and muting stops it.
        soundPlayBgm(!m_isMute);
    }

    public void onButtonBlog() {
        // Only works from the wait state.
        if (m_cMain.m_curGameState != gameState.wait)   return;

        Application.OpenURL("https://blog.example/devlog/1");
    }

    public void debuglog(string _log) {
        if (m_isDev)
            Debug.Log(_log);
    }

    /// <summary>
    /// Moves each filled slot among 0–8 up by one, dropping slot 9, and sums the moved scores. It
    /// counts them plus the new score, then puts the new score in slot 0. With a history of 100,
    /// 200 and a score of 300, the history becomes 300, 100, 200 and the point is 600 / 3 = 200.
    /// </summary>
    public void SetScoreHistory() {
        m_playerInfo.point = 0;
        int nCount = 1;
        for (int i = 8; i > -1; i--) {
            if (m_playerInfo.scoreHistory[i] > -1) {
                m_playerInfo.scoreHistory[i + 1] = m_playerInfo.scoreHistory[i];
                m_playerInfo.point += m_playerInfo.scoreHistory[i];
                nCount++;
            }
        }
        m_playerInfo.scoreHistory[0] = m_playerInfo.score;
        m_playerInfo.point = (m_playerInfo.point + m_playerInfo.score) / nCount;
    }

    /// <summary>
    /// Averages the leading filled slots, stopping at the first -1.
    /// </summary>
    public int GetPoint() {
        int nPoint = 0, nCount = 0;
        for (int i = 0; i < 10; i++) {
            if (m_playerInfo.scoreHistory[i] == -1)
                break;
            
            nPoint += m_playerInfo.scoreHistory[i];
            nCount++;
        }
        return nCount == 0 ? -1 : nPoint / nCount;
    }

    public void SetRecordText() {
        // The text does not change until a record above 0 exists. A point of 0 or below is left
        // blank, giving text such as "(300)".
        if (m_playerInfo.record > 0)
            m_textRecord.text = string.Format("{0}({1})", m_playerInfo.point > 0 ? m_playerInfo.point.ToString() : string.Empty, m_playerInfo.record);
    }

    /// <summary>
    /// Does nothing in dev mode. String keys and int keys are handled in separate cases, other
    /// ppIndex values are ignored, and a value of the wrong type throws on the cast.
    /// </summary>
    public void setPlayerPrefs(ppIndex _ppindex, object _value) {
        if (m_isDev)
            return;

        switch (_ppindex) {
            case ppIndex.id:    case ppIndex.password:  case ppIndex.playerName:       case ppIndex.skipAD:
                PlayerPrefs.SetString(_ppindex.ToString(), (string)_value);
                break;
            case ppIndex.record:    case ppIndex.mute:      case ppIndex.playcount:     case ppIndex.ttTouchDrag:
                PlayerPrefs.SetInt(_ppindex.ToString(), (int)_value);
                break;
        }
    }

    public void SetSkipAD() {
        m_strSkipDate = System.DateTime.Now.ToString();
        setPlayerPrefs(ppIndex.skipAD, m_strSkipDate);
    }

    /// <summary>
    /// Each call counts one game. It returns true unless the count is at least 5 and a stored skip
    /// time is at least one whole day old. In that case the skip is cleared and, if the "ads_video"
    /// placement is ready, that placement is shown with the result callback.
    /// </summary>
    public bool SetShowAD() {
        bool isShowAD = true;
        m_nPlayCount++;
        if (m_nPlayCount >= 5) {
            if (m_strSkipDate.Length > 0) {
                DateTime dtSkip = Convert.ToDateTime(m_strSkipDate);
                // The current time goes through the same string form as the stored skip time, so
                // both are parsed the same way.
                DateTime dtNow = Convert.ToDateTime(System.DateTime.Now.ToString());
                if ((dtNow - dtSkip).Days > 0) {
                    isShowAD = false;
                    m_strSkipDate = string.Empty;
                    setPlayerPrefs(ppIndex.skipAD, string.Empty);
                }
            }

            if (!isShowAD)
                if (Advertisement.IsReady("ads_video"))
                    Advertisement.Show("ads_video", m_showoptions);
        }
        setPlayerPrefs(ppIndex.playcount, m_nPlayCount);
        return isShowAD;
    }

    void OnAdsShowResultCallback(ShowResult _result) {
        // Only a finished view resets the count; skipped or failed views leave it as it is.
        if (_result == ShowResult.Finished) {
            m_nPlayCount = 0;
            setPlayerPrefs(ppIndex.playcount, m_nPlayCount);
        }
    }

    public void SetPlayerName(string _name) {
        m_playerInfo.playerName = _name;
        m_textPlayerName.text = _name;
    }

    public void SetPlayerScore(int _score) {
        m_playerInfo.score = _score;
        // "n0" formats with group separators and no decimals.
        m_textScore.text = _score.ToString("n0");
    }

    
}
