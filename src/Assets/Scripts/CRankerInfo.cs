/*
 * Fills one leaderboard row with the rank, the name and a "point(record)" score, and tints the top
 * three rows with medal colors.
 */
using UnityEngine;
using UnityEngine.UI;

public class CRankerInfo : MonoBehaviour
{
    [SerializeField] Text m_ranking, m_name, m_score;
    [SerializeField] Image m_Image;

    public void setRankerInfo(int _ranking, string _name, int _point, int _record) {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // Only ranks 0 to 2 have medal colors.
        if (_ranking < 3) {
            m_Image.color = Config.inst.m_arrColorMedal[_ranking];
        }
        
        // _ranking is zero-based; it is shown plus one, and only the first three ranks get a
        // suffix.
        m_ranking.text = string.Format("{0} {1}", (_ranking + 1).ToString(), _ranking > 2 ? "" 
            : _ranking == 0 ? "st" : _ranking == 1 ? "nd" : "th");
        m_name.text = _name;
        m_score.text = string.Format("{0}({1})", _point, _record);
    }
}
