/*
 * On-screen keyboard that appends typed characters to an externally assigned Text, up to 15
 * characters, upper-cased while the upper toggle is on. After each enable, the first key press or
 * backspace clears the Text's current content. A key press also makes the text fully opaque and
 * notifies the CAuthing component. Backspace runs as a coroutine: it deletes once, waits 0.3 s,
 * then deletes every 0.1 s until onBackspaceUp clears the flag or the text is empty.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CKeyboard : MonoBehaviour
{
    [SerializeField] private GameObject m_objUpper;
    [SerializeField] private CAuthing m_cAuthing;

    private bool m_isUpper = false;
    private bool m_isBackspace = false;

    private IEnumerator _ieBackspace = null;

    /// <summary>
    /// Must be assigned before any key handler runs, since every handler reads and writes it
    /// without a null check.
    /// </summary>
    public Text m_textKeyboard { get; set; }
    public bool m_isFirst { get; set; }

    private void OnEnable()
    {
        m_isUpper = false;
        // With the flag set again, the next key or backspace treats whatever the Text holds as
        // content to clear rather than to edit.
        m_isFirst = true;
        m_objUpper.SetActive(false);
    }

    public void onKeyInput(string _str)
    {
        if (m_isFirst)
        {
            Color _color = m_textKeyboard.color;
            _color.a = 1;
            m_textKeyboard.color = _color;
            m_textKeyboard.text = string.Empty;
            m_isFirst = false;
            m_cAuthing.SetKeyinputFirst();
        }
        Config.inst.soundPlay(effectSound.timer);
        // Once 15 characters are present, further keys still play the sound but add nothing.
        if (m_textKeyboard.text.Length >= 15)
            return;
        m_textKeyboard.text += m_isUpper ? _str.ToUpper() : _str;
    }

    public void onUpper()
    {
        Config.inst.soundPlay(effectSound.timer);
        m_isUpper = !m_isUpper;
        Transform[] _trArr = GetComponentsInChildren<Transform>();
        // Relies on the child hierarchy order: every second Transform from index 23 through 73
        // must carry a Text, and each of those has its case flipped.
        for (int _i = 23; _i < 74; _i += 2)
        {
            _trArr[_i].GetComponent<Text>().text = m_isUpper ? _trArr[_i].GetComponent<Text>().text.ToUpper() :
                _trArr[_i].GetComponent<Text>().text.ToLower();
        }
        m_objUpper.SetActive(m_isUpper);
    }

    public void onBackspace()
    {
        m_isBackspace = true;
        // Stopping the running repeat first keeps a second press from running two deletion loops
        // at once.
        if (_ieBackspace != null)
            StopCoroutine(_ieBackspace);
        _ieBackspace = ieBackspace();
        StartCoroutine(_ieBackspace);
    }

    private IEnumerator ieBackspace()
    {
        if (m_isFirst)
            m_textKeyboard.text = string.Empty;
        if (m_textKeyboard.text.Length > 0)
        {
            Config.inst.soundPlay(effectSound.timer);
            m_textKeyboard.text = m_textKeyboard.text.Substring(0, m_textKeyboard.text.Length - 1);
        }
        yield return new WaitForSeconds(0.3f);
        while (m_isBackspace)
        {
            // The else branch ends the loop once the text is empty, so the loop never spins
            // without yielding.
            if (m_textKeyboard.text.Length > 0)
            {
                Config.inst.soundPlay(effectSound.timer);
                m_textKeyboard.text = m_textKeyboard.text.Substring(0, m_textKeyboard.text.Length - 1);
                yield return new WaitForSeconds(0.1f);
            }
            else
                m_isBackspace = false;
        }
    }

    public void onBackspaceUp()
    {
        m_isBackspace = false;
        if (_ieBackspace != null)
            StopCoroutine(_ieBackspace);
    }
}
