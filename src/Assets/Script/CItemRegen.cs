/*
 * Spawns pickup items as children of this object at random points inside Config.inst.m_rtArea, one
 * every 0.5 to 2 seconds while fewer than five are live. RecvRegenItem substitutes the slow item
 * so the same type never spawns twice in a row and at most one reflect, coin or darkness pickup
 * exists at a time. Each spawned object is named with a running counter plus its type, so
 * itemDestroy and autoDestroy can find it by name and clear the matching flag.
 */
using System.Collections;
using UnityEngine;

public class CItemRegen : MonoBehaviour
{
    [SerializeField] GameObject[] m_spawnItem;
    [SerializeField] CDarkness m_cDarkness;

    public GameObject[] _spawnItem
    {
        get { return m_spawnItem; }
    }
    public CDarkness _cDarkness
    {
        get { return m_cDarkness; }
    }

    public bool _isReflect { get; set; }
    public bool _isBonus { get; set; }
    public bool _isDarkness { get; set; }

    /// <summary>
    /// Maximum number of live items; RegenItem skips spawning once m_nCountItem reaches it.
    /// </summary>
    const int c_nCountMax = 5;
    /// <summary>
    /// Running counter used in item names; it wraps back to 0 after passing 100.
    /// </summary>
    int m_nTotalCountItem;
    int m_nCountItem;
    /// <summary>
    /// True while a darkness pickup is on the field, as opposed to _isDarkness, which marks the
    /// effect itself.
    /// </summary>
    bool m_isItemShowDark;

    IEnumerator m_ieRegenItem;
    /// <summary>
    /// Identity map from random slot to prefab index; its length is itemIndex.max, which the
    /// initializer fixes at 5.
    /// </summary>
    int[] m_arrItemIndex = new int[(int)itemIndex.max] { 0, 1, 2, 3, 4 };
    int m_prevItemIndex = -1;

    private void Awake()
    {
        // Created but not started, so SetRegenStop and OnDestroy always have an enumerator to
        // stop.
        m_ieRegenItem = RegenItem();
    }

    private void OnDestroy()
    {
        if (m_ieRegenItem != null)
            StopCoroutine(m_ieRegenItem);
    }

    public void startRegenItem()
    {
        m_nCountItem = 0;    
        _isReflect = false;
        _isBonus = false;
        _isDarkness = false;
        m_isItemShowDark = false;
        m_ieRegenItem = RegenItem();
        StartCoroutine(m_ieRegenItem);
    }

    public void SetRegenStop()
    {
        if (m_ieRegenItem != null)
            StopCoroutine(m_ieRegenItem);

        int nChild = transform.childCount;
        for (int nCount = 0; nCount < nChild; nCount++)
        {
            // Destroy is deferred to the end of the frame, so child indices stay valid through the
            // loop.
            Destroy(transform.GetChild(nCount).gameObject);
        }

        m_nTotalCountItem = 0;
        m_nCountItem = 0;
    }

    public void itemDestroy(string _collName)
    {
        int nChild = transform.childCount;
        for (int nCount = 0; nCount < nChild; nCount++)
        {
            // Every child with exactly this name is removed and counted off m_nCountItem.
            if (transform.GetChild(nCount).gameObject.name.CompareTo(_collName) == 0)
            {
                m_nCountItem--;
                Destroy(transform.GetChild(nCount).gameObject);
            }
        }
    }

    /// <summary>
    /// Clears the flag for the collected item's type and removes the item. It then restarts the
    /// regen coroutine so its wait begins again, and spawns one replacement at once.
    /// </summary>
    public void autoDestroy(string _collName)
    {
        if (_collName.Contains("reflect"))
            _isReflect = false;
        else if (_collName.Contains("coin"))
            _isBonus = false;
        else if (_collName.Contains("darkness"))
            m_isItemShowDark = false;

        itemDestroy(_collName);


        if (m_ieRegenItem != null)
            StopCoroutine(m_ieRegenItem);

        m_ieRegenItem = RegenItem();
        StartCoroutine(m_ieRegenItem);

        sendRegenItem();
    }

    public void sendRegenItem()
    {
        int nIndex = UnityEngine.Random.Range(0, m_arrItemIndex.Length);
        // Picks a random point inset from each edge of the area by the item's rect xMax or yMax
        // plus 20 units; Random.Range with ints excludes the upper bound, so nIndex runs from 0 to
        // 4.
        float x = UnityEngine.Random.Range(Config.inst.m_rtArea.rect.xMin + m_spawnItem[m_arrItemIndex[nIndex]].GetComponent<RectTransform>().rect.xMax + 20, Config.inst.m_rtArea.rect.xMax - m_spawnItem[m_arrItemIndex[nIndex]].GetComponent<RectTransform>().rect.xMax - 20);
        float y = UnityEngine.Random.Range(Config.inst.m_rtArea.rect.yMin + m_spawnItem[m_arrItemIndex[nIndex]].GetComponent<RectTransform>().rect.yMax + 20, Config.inst.m_rtArea.rect.yMax - m_spawnItem[m_arrItemIndex[nIndex]].GetComponent<RectTransform>().rect.yMax - 20);
        RecvRegenItem(nIndex, x, y);
    }

    IEnumerator RegenItem()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(.5f, 2f));
            // With five items live, the loop keeps waiting and rechecking instead of spawning.
            if (m_nCountItem >= c_nCountMax)
                continue;
            sendRegenItem();
        }
    }

    public void RecvRegenItem(int _itemIndex, float _x, float _y)
    {
        int nIndex = m_arrItemIndex[_itemIndex];
        // For example, if the last spawn was a coin and coin is drawn again, slow spawns instead;
        // slow itself may repeat.
        if (nIndex != (int)itemIndex.slow && m_prevItemIndex == nIndex)
        {
            nIndex = (int)itemIndex.slow;
        }

        if (nIndex == (int)itemIndex.reflect)
        {
            if (_isReflect)
            {
                nIndex = (int)itemIndex.slow;
            }
            else
            {
                _isReflect = true;
            }
        }
        else if (nIndex == (int)itemIndex.darkness)
        {
            if (_isDarkness || m_isItemShowDark)
            {
                nIndex = (int)itemIndex.slow;
            }
            else
            {
                m_isItemShowDark = true;
            }
        }
        else if (nIndex == (int)itemIndex.coin)
        {
            if (_isBonus)
            {
                nIndex = (int)itemIndex.slow;
            }
            else
            {
                _isBonus = true;
            }
        }

        GameObject go = Instantiate(m_spawnItem[nIndex], transform);
        // A counter of 7 with a reflect item gives "7reflect"; superslow is the fallback for any
        // index not listed.
        go.name = m_nTotalCountItem.ToString() + (nIndex == (int)itemIndex.reflect ? "reflect" : nIndex == (int)itemIndex.slow ? "slow" : nIndex == (int)itemIndex.darkness ? "darkness" : nIndex == (int)itemIndex.coin ? "coin" : "superslow");
        go.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
        go.SetActive(true);
        m_nTotalCountItem++;
        if (m_nTotalCountItem > 100)
            m_nTotalCountItem = 0;

        m_nCountItem++;
        
        m_prevItemIndex = nIndex;
    }

    public void SetShowDarkness(bool _isShow)
    {
        // Both darkness flags are set together, so no darkness pickup spawns while the effect
        // shows; CDarkness calls this with false when its fade-out ends.
        _isDarkness = _isShow;
        m_isItemShowDark = _isShow;
        m_cDarkness.gameObject.SetActive(_isShow);
    }
}
