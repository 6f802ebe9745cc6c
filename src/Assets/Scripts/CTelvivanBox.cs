/*
 * Toggles a panel and, while its play switch is on, runs a timed loop that updates up to ten
 * server PlayerData records belonging to a fixed list of user names. Each step waits 1 to 10
 * seconds, makes a random score for a random name, shifts that score into the name's local
 * ten-score history, and writes the resulting record and average point back to the matching server
 * object. The loop is a coroutine started and stopped by its string name, and it schedules its
 * next step only from the server query callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NCMB;
using System.Collections.Generic;

public class CTelvivanBox : MonoBehaviour
{
    [SerializeField] GameObject m_objBox, m_objDonate;
    [SerializeField] Text m_textDevPlayerPlay;
    bool m_isDevPlayerPlay;
    int m_nCountDevPlay;
    string[] m_strUserName = new string[] { "Runner01", "Runner02", "Runner03", "Runner04", "Runner05", "Runner06", "Runner07", "Runner08",
    "Runner09", "Runner10", "Runner11", "Runner12", "Runner13", "Runner14", "Runner15"  };
    /// <summary>
    /// Index permutation that is reshuffled on each step.
    /// </summary>
    int[] m_arrIndex;
    /// <summary>
    /// Ten-score history per name, kept only in memory, with slot 0 the newest.
    /// </summary>
    int[][] m_arrHistory;
    int m_prevUserIndex = -1;

    public void Start() {
        m_objBox.SetActive(false);
        m_arrIndex = new int[m_strUserName.Length];
        m_arrHistory = new int[m_strUserName.Length][];
        for (int i = 0; i < m_strUserName.Length; i++) {
            m_arrIndex[i] = i;
            m_arrHistory[i] = new int[10];
            for (int j = 0; j < 10; j++)
                m_arrHistory[i][j] = Random.Range(80, 300);
        }
    }

    public void SetShow() {
        // The panel only opens or closes while the main state is wait.
        if (Config.inst.m_cMain.m_curGameState != gameState.wait)
            return;

        m_objBox.SetActive(!m_objBox.activeSelf);
        if (m_objBox.activeSelf)
        {
            Config.inst.m_cRankingScroll.gameObject.SetActive(false);
            m_objDonate.SetActive(false);
        }
    }


    public void SetDevPlayerDataPlay() {
        m_isDevPlayerPlay = !m_isDevPlayerPlay;

        m_textDevPlayerPlay.color = Config.inst.m_arrColor[m_isDevPlayerPlay ? 1 : 0];
        if (m_isDevPlayerPlay) {
            Config.inst.m_textSeasonIndex.text = string.Empty;
            // Number of steps before the loop turns itself off.
            m_nCountDevPlay = 10;
            // Started by name so the string-based StopCoroutine below can stop it.
            StartCoroutine("ieStartDevPlayerPlay", null);
        }
        else {
            StopCoroutine("ieStartDevPlayerPlay");
        }
    }

    void StartDevPlayerPlay() {
        m_nCountDevPlay--;
  
        Debug.Log("StartDevPlayerPlay " + m_nCountDevPlay);
        // Weight table for the difficulty tiers. Of its 40 entries, tier 0 appears 3 times, tier 1
        // 15 times, tier 2 11 times, tier 3 7 times and tier 4 4 times.
        int[] arrCount = new int[] { 0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 3, 4, 4, 4, 4 };
         int nUserIndex = Random.Range(0, m_arrIndex.Length);
         // Rerolls until the name differs from the previous step's name; the loop can only end if
         // there are at least two names.
         while (true) {
             if (m_prevUserIndex != nUserIndex)
                 break;
             nUserIndex = Random.Range(0, m_arrIndex.Length);
         }
         m_prevUserIndex = nUserIndex;
        for (int i = 0; i < m_arrIndex.Length; i++) {
            int tempIndex = Random.Range(0, m_arrIndex.Length);
            int nTemp = m_arrIndex[i];
            m_arrIndex[i] = m_arrIndex[tempIndex];
            m_arrIndex[tempIndex] = nTemp;
        }
        string userName = m_strUserName[nUserIndex];
        int nCount = Random.Range(0, arrCount.Length);
        int nDifficultyIndex = arrCount[nCount];
        // Score range per tier, upper bound excluded: tier 0 gives 10–99, tier 1 gives 50–149,
        // tier 2 gives 100–199, tier 3 gives 150–299 and tier 4 gives 250–349.
        int nScore = Random.Range(nDifficultyIndex == 0 ? 10 : nDifficultyIndex == 1 ? 50 : nDifficultyIndex == 2
                 ? 100 : nDifficultyIndex == 3 ? 150 : 250, nDifficultyIndex == 0 ? 100
                 : nDifficultyIndex == 1 ? 150 : nDifficultyIndex == 2 ? 200 : nDifficultyIndex == 3 ? 300 : 350);
         
        int nPoint = 0;
        int nHighRecord = nScore;
        // Shifts slots 0–8 into slots 1–9, dropping the oldest score, sums the nine kept scores,
        // and takes the highest of them and the new score. For example, nine kept scores summing
        // to 1500 plus a new score of 200 give a point of 1700 / 10 = 170.
        for (int i = 8; i > -1; i--) {
            m_arrHistory[nUserIndex][i + 1] = m_arrHistory[nUserIndex][i];
            nPoint += m_arrHistory[nUserIndex][i + 1];
            if (m_arrHistory[nUserIndex][i] > nHighRecord)
                nHighRecord = m_arrHistory[nUserIndex][i];
        }
        m_arrHistory[nUserIndex][0] = nScore;
        nPoint = (nPoint + nScore) / 10;

        NCMBQuery<NCMBObject> query = new NCMBQuery<NCMBObject>(nsIndex.PlayerData.ToString());
        query.WhereEqualTo(nsIndex.userName.ToString(), userName);
        query.Find((List<NCMBObject> list, NCMBException e) =>
       {
           if (e == null) {
               if (list.Count > 0) {
                   // The stored record is only ever raised, never lowered, while the point is
                   // always overwritten.
                   if (nHighRecord > int.Parse(list[0][nsIndex.Record.ToString()].ToString()))
                       list[0][nsIndex.Record.ToString()] = nHighRecord;
                   list[0][nsIndex.Point.ToString()] = nPoint;
                   list[0].Save();

                   string strText = userName + " : " + nScore + " (" + nPoint + ")";
                   Config.inst.m_textSeasonIndex.text += strText + "\n";
                   Config.inst.m_cNotice.StartNoticeText(strText, 2);

                   // The next step is scheduled only here, after a matching record was saved and
                   // the switch is still on; a query error or a missing match ends the loop.
                   if (m_isDevPlayerPlay)
                        StartCoroutine("ieStartDevPlayerPlay", null);

               }
           }
       });
    }
    IEnumerator ieStartDevPlayerPlay() {
        yield return new WaitForSeconds(Random.Range(1f, 10f));
        // After ten steps the count reaches 0, and the toggle turns the loop off.
        if (m_nCountDevPlay == 0)
            SetDevPlayerDataPlay();
        else
            StartDevPlayerPlay();
    }
}
