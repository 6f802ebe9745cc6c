/*
 * Drives a UI missile that moves in a straight line toward a target RectTransform inside the area
 * rect taken from Config. SetShowMissle activates and places it, then aims it. Update moves it and
 * re-aims each time it leaves the area bounds. On the third wall contact, ieSetBoostart waits a
 * short random delay, raises the speed and shows the booster. After that, every non-wall aim also
 * schedules another re-aim 0.5 to 2 seconds later. OnEnable restores the normal speed and counters
 * whenever the object is reactivated.
 */
using System.Collections;
using UnityEngine;

public class cWaitBoll : MonoBehaviour
{
    [SerializeField] RectTransform m_rtTarget;

    RectTransform m_rt;
    RectTransform m_rtArea;
    Vector2 m_vDir;
    float m_fMoveSpeed;
    int m_nCountMissileAttack;
    bool m_isStart;
    bool m_isBooster;
    bool m_isWallColl;

    [SerializeField] GameObject m_objBooster;

    /// <summary>
    /// Holds the pending re-aim coroutine so it can be stopped before a new one starts, and when
    /// the object is disabled or destroyed.
    /// </summary>
    IEnumerator m_ieAttack;


    void Awake()
    {
        m_rtArea = Config.inst.m_rtArea;

        m_rt = GetComponent<RectTransform>();
    }

    void OnDisable()
    {
        if (m_ieAttack != null)
        {
            StopCoroutine(m_ieAttack);
        }
    }
    void OnDestroy()
    {
        if (m_ieAttack != null)
        {
            StopCoroutine(m_ieAttack);
        }
    }

    // Use this for initialization
    void OnEnable()
    {
        m_objBooster.SetActive(false);
        m_nCountMissileAttack = 0;
        m_isStart = false;
        m_isBooster = false;
        // Normal speed, in anchored units per second, because the direction vector is normalized.
        m_fMoveSpeed = 100f;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing moves until StartAttack has set a direction.
        if (!m_isStart) return;
        transform.Translate(m_vDir * m_fMoveSpeed * Time.deltaTime);
        if (m_rt.anchoredPosition.y + m_rt.rect.yMax > m_rtArea.rect.yMax ||
            m_rt.anchoredPosition.y + m_rt.rect.yMin < m_rtArea.rect.yMin ||
            m_rt.anchoredPosition.x + m_rt.rect.yMin < m_rtArea.rect.xMin ||
            m_rt.anchoredPosition.x + m_rt.rect.yMax > m_rtArea.rect.xMax)
        {
            // This flag makes one continuous stay outside the bounds count as a single contact. It
            // is cleared in the else branch once the missile is back inside.
            if (m_isWallColl) return;
            m_isWallColl = true;
            StartAttack(true);
            m_nCountMissileAttack++;
            // The check is for equality, so the booster coroutine starts only on the third contact
            // and not on later ones.
            if (m_nCountMissileAttack == 3)
            {
                StartCoroutine("ieSetBoostart");
            }
        }
        else
        {
            if (m_isWallColl) m_isWallColl = false;
        }
    }

    IEnumerator ieAttack()
    {
        yield return new WaitForSeconds(Random.Range(0.5f, 2f));
        // In booster mode, this call starts ieAttack again, so the missile keeps re-aiming at
        // random intervals until the coroutine is stopped.
        StartAttack();
    }
    IEnumerator ieSetBoostart()
    {
        yield return new WaitForSeconds(Random.Range(0.5f, 1f));
        m_isBooster = true;
        m_fMoveSpeed = 250f;
        m_objBooster.SetActive(true);
        StartAttack();
    }

    public void SetShowMissle(Vector2 _rtPos)
    {
        gameObject.SetActive(true);
        m_rt.anchoredPosition = _rtPos;
        StartAttack();
    }

    void StartAttack(bool _isWall = false)
    {
        // Wall re-aims skip rescheduling, so a timed re-aim already pending is not restarted by a
        // wall hit.
        if (m_isBooster && !_isWall)
        {
            if (m_ieAttack != null)
            {
                StopCoroutine(m_ieAttack);
            }
            m_ieAttack = ieAttack();
            StartCoroutine(m_ieAttack);
        }
        // The direction is taken between world positions at the moment of the call, so the missile
        // heads to where the target is now, not where it will be.
        m_vDir = m_rtTarget.position - transform.position;
        m_vDir.Normalize();
        m_isStart = true;
    }
}
