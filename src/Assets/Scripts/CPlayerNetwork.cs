/*
 * Drives the player object's collision outcomes. While the main controller is in the play state, a
 * bullet hit either spends a reflect buff or ends the game, and item pickups are handled according
 * to the item object's name. Slow pickups set a debuff and run a one-second countdown coroutine,
 * which shows the remaining time and tells the main controller when the slow ends. Shared state is
 * read and written through the Config singleton, and this object registers itself with that
 * singleton on Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CPlayerNetwork : MonoBehaviour
{
    [SerializeField] Image m_image;
    [SerializeField] AudioSource m_audio;
    [SerializeField] AudioClip[] m_audioCilp;
    [SerializeField] GameObject[] m_arrItem;
    [SerializeField] Text m_textBuffTimer;
    [SerializeField] GameObject m_objBomb;
    /// <summary>
    /// Current slow state; none means no countdown coroutine is meant to be running.
    /// </summary>
    debuffIndex m_debuff;
    buffIndex m_buff;
    /// <summary>
    /// Seconds left on the slow countdown; every slow pickup resets it to 5, so a pickup during a
    /// running countdown lengthens it.
    /// </summary>
    int m_nBuffTimer;
    /// <summary>
    /// Kept so the countdown can be stopped when a new one starts or when the player dies.
    /// </summary>
    IEnumerator m_ieBuffTimer;

    void Start() {
        // Registers with the main controller, which Config._player reads through.
        Config.inst.m_cMain.m_cPlayer = this;
    }

    void OnEnable() {
        // Undoes the death visuals from SetPlayerTriggerBullet when the player is shown again.
        m_objBomb.SetActive(false);
        m_image.enabled = true;
    }

    void OnTriggerEnter2D(Collider2D _coll) {
        if (Config.inst.m_cMain.m_curGameState != gameState.play)
            return;

        if (_coll.CompareTag("bullet")) {
            // Passes the seconds elapsed since the round's start time.
            SetPlayerTriggerBullet(Time.time - Config.inst.m_cMain.m_fStartTime);
        } else if (_coll.CompareTag("item")) {
            SetColliderItem(_coll.gameObject.name);
        }
    }

    void SetColliderItem(string _collName) {
        PlayerAudio(audioIndex.pickup);
        Config.inst._itemRegen.itemDestroy(_collName);

        // The item is chosen by a substring of its object name. "superslow" is tested before
        // "slow" because Contains("slow") also matches it.
        if (_collName.Contains("reflect")) {
            m_buff = buffIndex.reflect;
            m_arrItem[0].SetActive(true);
            Config.inst._itemRegen._isReflect = false;
        } else if (_collName.Contains("coin")) {
            Config.inst.m_nBonus += 30;
            Config.inst._itemRegen._isBonus = false;
        } else if (_collName.Contains("darkness"))  {
            Config.inst._itemRegen.SetShowDarkness(true);
        } else if (_collName.Contains("superslow")) {
            SetSlowPlayer(true);
        } else if (_collName.Contains("slow") ) {
            // _isSlow is 1 only while superslow is active, so a plain slow pickup keeps superslow
            // rather than downgrading it.
            SetSlowPlayer(_isSlow ==1 ? true : false);
        }
    }

    void SetSlowPlayer(bool _isSuperslow = false) {
        Config.inst.m_cMain.SetMousePointerShow(true);
        m_nBuffTimer = 5;
        m_textBuffTimer.text = "5";
        // A coroutine starts only when no debuff is running; otherwise the running countdown picks
        // up the reset timer.
        if (m_debuff == debuffIndex.none)
        {
            if (m_ieBuffTimer != null)
                StopCoroutine(m_ieBuffTimer);

            m_ieBuffTimer = StartBuffTimer();
            StartCoroutine(m_ieBuffTimer);
        }
            
        m_debuff = _isSuperslow ? debuffIndex.superslow : debuffIndex.slow;
        // Text color index 1 marks superslow and index 2 marks slow.
        m_textBuffTimer.color = Config.inst.m_arrColor[_isSuperslow ? 1 : 2];
    }

    /// <summary>
    /// Each pass decrements and then shows the count. Starting from 5 it shows 4 at once, then 3,
    /// 2, 1 and 0 a second apart; at -1 it clears the debuff and calls SetSlowEnd, about five
    /// seconds after pickup. The tick sound also plays on that final pass.
    /// </summary>
    IEnumerator StartBuffTimer() {
        while (m_nBuffTimer >= 0) {
            m_nBuffTimer--;
            m_textBuffTimer.text = m_nBuffTimer.ToString();
            if (m_nBuffTimer < 0) {
                m_debuff = debuffIndex.none;
                m_textBuffTimer.text = string.Empty;
                Config.inst.m_cMain.SetSlowEnd();
            }
            PlayerAudio(audioIndex.effectTimer);
            yield return new WaitForSeconds(1);
        }
    }

    public void SetPlayerTriggerBullet(float _fTime) {
        // A reflect buff absorbs one hit. The buff is used up, the shield is hidden, and the bomb
        // effect is shown in the shield's color, with no game over.
        if (m_buff == buffIndex.reflect) {
            PlayerAudio(audioIndex.reflect_bomb);
            m_buff = buffIndex.none;
            m_arrItem[0].SetActive(false);

            m_objBomb.SetActive(true);
            m_objBomb.GetComponent<Image>().color = m_arrItem[0].GetComponent<Image>().color;
        }
        else {
            if (Config.inst.m_isImmortal)   return;

            // Random.Range with int bounds excludes 3, so this picks one of the three dead clips.
            PlayerAudio((audioIndex)UnityEngine.Random.Range(0, 3));
            Config.inst.m_cMain.RecvGameOver(true);
            Config.inst.m_cMain.PointerUp();
            m_objBomb.GetComponent<Image>().color = m_image.color;
            m_objBomb.SetActive(true);
            m_image.enabled = false;
            // Stops a running slow countdown so SetSlowEnd is not called after the game is over.
            if (m_ieBuffTimer != null) {
                StopCoroutine(m_ieBuffTimer);
                m_textBuffTimer.text = string.Empty;
                m_debuff = debuffIndex.none;
                Config.inst.m_cMain.SetMousePointerShow(false);
            }
        }
    }

    void PlayerAudio(audioIndex _index) {
        if (Config.inst.m_isMute)   return;

        // The clip array order must match the audioIndex order.
        m_audio.clip = m_audioCilp[(int)_index];
        m_audio.Play();
    }
    enum audioIndex {
        dead00, dead01, dead02, pickup, reflect_bomb, effectTimer, max
    }
    enum buffIndex {
        none, reflect, max
    }
    enum debuffIndex {
        none, slow, superslow, max
    }

    /// <summary>
    /// Looks the component up on every access.
    /// </summary>
    public RectTransform recttransform { get { return GetComponent<RectTransform>(); } }
    /// <summary>
    /// Returns 0 for slow, 1 for superslow and -1 when no debuff is active.
    /// </summary>
    public int _isSlow { get { return m_debuff == debuffIndex.slow ? 0 : 
                m_debuff == debuffIndex.superslow ? 1 : -1; } }
}
