/*
 * Shows a notice panel with text and hides it after a timer, using either a given string or a
 * fixed message chosen by noticeIndex. Each new notice stops the pending hide coroutine, so the
 * latest notice gets its full display time. StartActionAfterNotice schedules a fixed-message
 * notice after a delay and replaces any one still pending. OnDestroy stops both stored coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CNoticeManager : MonoBehaviour
{
    [SerializeField] private GameObject m_noticeBg;
    [SerializeField] private Text m_textNotice;

    private IEnumerator m_ieNoticeText;
    private IEnumerator m_ieDelayNotice;

    private void OnDestroy()
    {
        if (m_ieNoticeText != null)
            StopCoroutine(m_ieNoticeText);
        if (m_ieDelayNotice != null)
            StopCoroutine(m_ieDelayNotice);
    }

    private void StartActionAfterNotice(noticeIndex _index, float _delay)
    {
        if (m_ieDelayNotice != null)
            StopCoroutine(m_ieDelayNotice);
        // Delayed notices are shown for the default 2 s, because no _timer is passed here.
        m_ieDelayNotice = ieDelayNotice(_index, _delay);
        StartCoroutine(m_ieDelayNotice);
    }

    private IEnumerator ieDelayNotice(noticeIndex _index, float _delay, float _timer = 2f)
    {
        yield return new WaitForSeconds(_delay);
        StartNotice(_index, _timer);
    }

    private IEnumerator ieNoticeText(float _delay = 2)
    {
        yield return new WaitForSeconds(_delay);
        m_noticeBg.SetActive(false);
    }

    public void StartNoticeText(string _msg, float _timer = 2f)
    {
        m_noticeBg.SetActive(true);
        m_textNotice.text = _msg;
        if (m_ieNoticeText != null)
            StopCoroutine(m_ieNoticeText);
        m_ieNoticeText = ieNoticeText(_timer);
        StartCoroutine(m_ieNoticeText);
    }

    public void StartNotice(noticeIndex _noticeIndex, float _timer = 2)
    {
        // An index without a case leaves the text empty while the panel is still shown.
        string _str = string.Empty;
        switch (_noticeIndex)
        {
            case noticeIndex.MSG_RESET_NICKNAME: _str = "Nickname has been changed"; break;
            case noticeIndex.MSG_DONATE_SUCCESS: _str = "THANK YOU FOR YOUR DONATION"; break;
            case noticeIndex.ERR_DONATE_FAILED: _str = "Donate failed"; break;
        }
        m_noticeBg.SetActive(true);
        m_textNotice.text = _str;
        if (m_ieNoticeText != null)
            StopCoroutine(m_ieNoticeText);
        m_ieNoticeText = ieNoticeText(_timer);
        StartCoroutine(m_ieNoticeText);
    }
}
