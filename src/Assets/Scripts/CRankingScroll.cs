/*
 * Runs the ranking panel. It creates a fixed pool of row objects at Start; on show it triggers
 * Config.LoadRanking, whose query callbacks fill rows in order through addRanker and hide leftover
 * rows through addRankerEnd. It also shows the local player's name, point, record and last ten
 * scores, and toggles whether the list is sorted by point or by record.
 */
using UnityEngine;
using UnityEngine.UI;

public class CRankingScroll : MonoBehaviour
{
    [SerializeField] GameObject prefabUserInfo;
    [SerializeField] Transform parent;
    [SerializeField] RectTransform rectElement;
    public Text m_PlayerRanking;
    [SerializeField] Text m_PlayerName, m_PlayerPoint, m_PlayerHistory;
    public Text m_textLoading;
    [SerializeField] Text m_textWarning;
    [SerializeField] Text m_textListIndex;

    /// <summary>
    /// Row pool; rows are reused by showing and hiding them, and none are created after Start.
    /// </summary>
    CRankerInfo[] m_arrRankerInfo = new CRankerInfo[(int)consts.rankerMax];
    /// <summary>
    /// Last point and rank passed to addRanker, used to give tied points the same rank.
    /// </summary>
    int m_prevPoint = -1;
    int m_prevRanking = -1;
    bool m_isListPoint = true;
    public bool _isListPoint { get { return m_isListPoint; } }

    void Start() {
        for (int i = 0; i < (int)consts.rankerMax; i++) {
            GameObject tempUI = Instantiate(prefabUserInfo, parent);
            m_arrRankerInfo[i] = tempUI.GetComponent<CRankerInfo>();
            m_arrRankerInfo[i].gameObject.SetActive(false);
        }
    }
    public void setListIndex() {
        m_isListPoint = !m_isListPoint;
        m_textListIndex.text = m_isListPoint ? "Point" : "Record";
    }
    public void onShow(bool _isShow) {
        Config.inst.soundPlay(effectSound.timer);
        gameObject.SetActive(_isShow);
        Config.inst.m_cMain.m_GameButtonBox.SetActive(!_isShow);
        if (_isShow) {
            // Resets the list position on every open.
            rectElement.anchoredPosition = new Vector2(-4, 0);
            Config.inst.LoadRanking();
            m_PlayerName.text = Config.inst.m_playerInfo.playerName;
            // A record of -1 or lower leaves the point text untouched; a point of zero or less is
            // left blank inside the format.
            if (Config.inst.m_playerInfo.record > -1)
                m_PlayerPoint.text = string.Format("{0}({1})", Config.inst.m_playerInfo.point > 0 ? Config.inst.m_playerInfo.point.ToString() : string.Empty
                , Config.inst.m_playerInfo.record);
            m_PlayerHistory.text = string.Empty;
            int nCount = 0;
            // Reads scores oldest first, from slot 9 down to slot 0 (the newest), and joins them
            // with " - ". The break at slot 0 keeps a separator off the end.
            for (int i = 9; i > -1; i--) {
                if (Config.inst.m_playerInfo.scoreHistory[i] > -1) {
                    nCount++;
                    m_PlayerHistory.text += string.Format("{0}", Config.inst.m_playerInfo.scoreHistory[i]);
                    if (i == 0) break;
                    else        m_PlayerHistory.text += " - ";
                }
            }

            // An empty slot 9 means fewer than ten games; with 7 scores the warning reads "Play 3
            // more times".
            if (Config.inst.m_playerInfo.scoreHistory[9] == -1) {
                m_textWarning.text = string.Format("Play {0} more times", 10 - nCount);
            } else {
                if (m_textWarning.gameObject.activeSelf)
                    m_textWarning.gameObject.SetActive(false);
            }
        }
    }
    public void addRanker(int _index, string _name, int _point, int _record) {
        int ranking = _index;
        
        // Equal points reuse the previous rank, so points 300, 300 and 250 give ranks 0, 0 and 2.
        if (m_prevPoint == _point)
            ranking = m_prevRanking;

        m_arrRankerInfo[_index].setRankerInfo(ranking, _name, _point, _record);
        m_prevPoint = _point;
        m_prevRanking = ranking;
    }
    /// <summary>
    /// Shown rows run without gaps from row 0, so hiding stops at the first row that is already
    /// hidden.
    /// </summary>
    public void addRankerEnd(int _index) {
        for (int i = _index; i < (int)consts.rankerMax; i++) {
            if (!m_arrRankerInfo[i].gameObject.activeSelf)
                break;
            m_arrRankerInfo[i].gameObject.SetActive(false);
        }
    }
}
