/*
 * Shows and hides tutorial overlays: one shared root object plus one child per ttIndex entry.
 * SetShowTutorial records the current tutorial and, for the drag tutorial, the player's position.
 * Update then holds the player at that position on every frame. SetCloseTutorial hides both
 * objects, sends a pointer-down to the main controller, stores a completion flag in player prefs
 * and marks the tutorial done.
 */
using UnityEngine;

public enum ttIndex
{
    touchdrag = 0,
    max,
}
public class CTutorial : MonoBehaviour
{
    [SerializeField] GameObject m_objTutorial;
    [SerializeField] GameObject[] m_objects;

    bool[] m_isTutorial;
    ttIndex m_curTutorial;
    Vector3 m_playerPrevPosition;

    /// <summary>
    /// The array comes in from outside. SetCloseTutorial writes to it by tutorial index, so it must
    /// be assigned before any tutorial is closed.
    /// </summary>
    public bool[] _isTutorial { set { m_isTutorial = value; } get { return m_isTutorial; } }

    void Update()
    {
        if (m_curTutorial == ttIndex.touchdrag)
        {
            Config.inst._player.transform.position = m_playerPrevPosition;
        }
    }

    public void SetCloseTutorial(int _index)
    {
        m_objTutorial.SetActive(false);
        m_objects[_index].SetActive(false);
        switch ((ttIndex)_index)
        {
            case ttIndex.touchdrag:
            Config.inst.m_cMain.PointerDown();
            // The pref key is offset from ppIndex.ttTouchDrag by the tutorial index, so index 0
            // writes the ttTouchDrag key.
            Config.inst.setPlayerPrefs(ppIndex.ttTouchDrag + _index, 1);
            m_isTutorial[_index] = true;
            break;
        }
    }

    public void SetShowTutorial(ttIndex _index)
    {
        m_curTutorial = _index;
        m_objTutorial.SetActive(true);
        m_objects[(int)_index].SetActive(true);
        switch (_index)
        {
            case ttIndex.touchdrag:
            m_playerPrevPosition = Config.inst._player.transform.position;
            break;
        }
    }
}
