/*
 * Shows a darkness effect: when enabled it fades two images in, counts down 3 seconds, then fades
 * out and has Config.inst._itemRegen hide the darkness, which disables this object again.
 * SetGameOver jumps straight to the fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CDarkness : MonoBehaviour
{
    [SerializeField] Text m_textTimer;
    [SerializeField] Image m_imgBg;
    [SerializeField] Image m_imgDarkness;
    [SerializeField] Transform m_playerOri;
    [SerializeField] Transform m_player;

    int m_nTimer;
    float m_fAlpha;
    Color m_clrBg = new Color(0, 0, 0, 1);
    Color m_clrDarkness = new Color(1, 1, 1, 1);

    private void OnEnable()
    {
        m_fAlpha = 0;
        m_textTimer.text = string.Empty;
        StopCoroutine("Timer");
        StartCoroutine("Fadein");
    }

    private void Update()
    {
        // Keeps m_player pinned to m_playerOri every frame while active.
        m_player.position = m_playerOri.position;
    }

    IEnumerator Fadein()
    {
        // Alpha rises by 0.1 per frame; floating-point steps can miss 1 exactly, so it is clamped
        // after the loop.
        while (m_fAlpha <= 1f)
        {
            m_clrBg.a = m_fAlpha;
            m_clrDarkness.a = m_fAlpha;
            m_imgBg.color = m_clrBg;
            m_imgDarkness.color = m_clrDarkness;
            yield return 0;
            m_fAlpha += 0.1f;
        }
        m_clrBg.a = 1;
        m_clrDarkness.a = 1;
        m_fAlpha = 1;
        m_imgBg.color = m_clrBg;
        m_imgDarkness.color = m_clrDarkness;
        StartCoroutine("Timer");
    }

    IEnumerator Fadeout()
    {
        // Starts from the current alpha, so an interrupted fade-in fades out without first jumping
        // to full dark.
        for (float ftime = m_fAlpha; ftime >= 0; ftime -= 0.1f)
        {
            m_clrBg.a = ftime;
            m_clrDarkness.a = ftime;
            m_imgBg.color = m_clrBg;
            m_imgDarkness.color = m_clrDarkness;
            yield return 0;
        }
        Config.inst._itemRegen.SetShowDarkness(false);
    }

    public void SetGameOver()
    {
        if (!gameObject.activeSelf)
            return;
        StopCoroutine("Fadein");
        StopCoroutine("Timer");
        StartCoroutine("Fadeout");
    }

    /// <summary>
    /// Shows 3, 2 and 1 for one second each, then 0.
    /// </summary>
    IEnumerator Timer()
    {
        m_nTimer = 3;

        while (m_nTimer > 0)
        {
            m_textTimer.text = m_nTimer.ToString();
            yield return new WaitForSeconds(1.0f);
            m_nTimer--;
        }
        m_textTimer.text = "0";
        StartCoroutine("Fadeout");
    }
}
