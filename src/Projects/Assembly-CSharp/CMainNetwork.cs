/*
 * Runs a dodge game in UI space. A bullet rests on one edge of an area and, after a random delay,
 * launches toward the player. It flies until it crosses an area edge, then settles on that edge
 * and the cycle repeats. The game moves wait → countdown → play → gameover, with SetGameState
 * running the entry actions for each state. Update moves the player after the pointer, moves the
 * flying bullet and, during play, updates the score. m_rtBullet is indexed by bulletState, so each
 * edge's bullet and the flying attack bullet are separate RectTransforms switched on and off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class CMainNetwork : NetworkBehaviour
{
    /// <summary>
    /// Indexed by bulletState and needs at least (int)bulletState.max entries, because Start
    /// touches every one of them.
    /// </summary>
    [SerializeField][Header("Rect Transfrom")] private RectTransform[] m_rtBullet;
    [SerializeField] private RectTransform m_rtArea;
    [SerializeField] private RectTransform m_rtJumpAni;
    [SerializeField] private RectTransform m_rtMousePointer;
    [SerializeField] private RectTransform m_rtAttackTarget;

    [SerializeField][Header("Text")] private Text m_textCountdown;

    [Header("Script")]
    public CItemRegen m_cItemRegen;
    [SerializeField] private CTutorial m_cTutorial;
    [SerializeField] private cWaitBoll[] m_cMissile;

    public CPlayerNetwork m_cPlayer;

    [SerializeField][Header("etc")] private GameObject m_TouchPad;
    [SerializeField] private CAuthing m_AuthBox;
    public GameObject m_GameButtonBox;

    public gameState m_curGameState { get; set; }
    private bulletState m_curBulletState = bulletState.right;
    private bulletState m_attackDirection;

    private float m_fDefaultMoveSpeed = 200;

    /// <summary>
    /// Offset between the pointer and the player captured in PointerDown, so the player keeps the
    /// same offset from the finger while it drags.
    /// </summary>
    private Vector2 m_dist;

    private bool m_isAttack;
    private bool m_isPointerDown;
    private float m_fAttackMoveSpeed;
    public float m_fStartTime { get; set; }

    /// <summary>
    /// Attacks launched in the current game; it raises flight speed, triggers missiles at 5, 10 and
    /// 15, and narrows the delay range between attacks.
    /// </summary>
    private int m_nAttackCount;

    private int m_nGameStartCountdown;
    private IEnumerator m_ieAttackStartCoroutine;
    private IEnumerator m_ieGameOverCoroutine;
    private IEnumerator m_ieGameCountdownCoroutine;

    public bool _isShowAuthBox { get { return m_AuthBox.gameObject.activeSelf; } }

    private void Awake()
    {
        // Starting at max, not wait, keeps the first SetGameState(wait) from mainLogin from being
        // dropped by the same-state check.
        m_curGameState = gameState.max;
        m_cTutorial._isTutorial = new bool[(int)ttIndex.max];
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        QualitySettings.pixelLightCount = 0;
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
        // Created up front so that StopCoroutine in SetGameState and OnDestroy always has a
        // reference, even before a countdown has run.
        m_ieGameCountdownCoroutine = GameCountdownCoroutine();
    }

    private void Start()
    {
        m_curBulletState = bulletState.right;
        for (int _i = 0; _i < (int)bulletState.max; _i++)
        {
            if (m_curBulletState != (bulletState)_i)
                m_rtBullet[_i].gameObject.SetActive(false);
        }
        m_AuthBox.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (m_isPointerDown)
            PointerMove();
        if (m_isAttack)
            AttackMove();
        if (m_curGameState == gameState.play)
        {
            if (m_cPlayer != null)
                Config.inst.SetPlayerScore((int)((Time.time - m_fStartTime) * 10) + Config.inst.m_nBonus);
        }
    }

    private void OnDestroy()
    {
        if (m_ieAttackStartCoroutine != null)
            StopCoroutine(m_ieAttackStartCoroutine);
        if (m_ieGameOverCoroutine != null)
            StopCoroutine(m_ieGameOverCoroutine);
        if (m_ieGameCountdownCoroutine != null)
            StopCoroutine(m_ieGameCountdownCoroutine);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Losing focus during play ends the game with focus false, which skips SaveRecord, unless
        // either Config flag is set.
        if (!focus && m_curGameState == gameState.play)
        {
            if (!Config.inst.m_isImmortal)
            {
                if (!Config.inst.m_isTelvivan)
                    RecvGameOver(focus);
            }
        }
    }

    public void mainLogin()
    {
        for (int _i = 0; _i < (int)ttIndex.max; _i++)
            m_cTutorial._isTutorial[_i] = PlayerPrefs.GetInt((ppIndex.ttTouchDrag + _i).ToString()) == 0 ? false : true;
        SetGameState(gameState.wait);
    }

    public void SetGameState(gameState _gameState)
    {
        // Repeating the current state does nothing, so each state's entry actions run once per
        // change.
        if (m_curGameState == _gameState)
            return;
        m_curGameState = _gameState;
        if (m_curGameState == gameState.play)
        {
            m_textCountdown.text = string.Empty;
            m_fStartTime = Time.time;
            m_nAttackCount = 0;
            Config.inst.soundPlayBgm(true);
            m_cItemRegen.startRegenItem();
        }
        else if (m_curGameState == gameState.wait)
        {
            m_TouchPad.SetActive(false);
            m_GameButtonBox.SetActive(true);
            m_cPlayer.gameObject.SetActive(false);
            Config.inst.soundPlayBgm(false);
            if (m_ieGameCountdownCoroutine != null)
                StopCoroutine(m_ieGameCountdownCoroutine);
        }
        else if (m_curGameState == gameState.countdown)
        {
            // The countdown only begins when SetShowAD returns true; otherwise the state is set to
            // wait directly, and the wait entry actions do not run.
            if (!Config.inst.SetShowAD())
            {
                m_curGameState = gameState.wait;
                return;
            }
            m_TouchPad.SetActive(true);
            m_GameButtonBox.SetActive(false);
            m_cPlayer.gameObject.SetActive(true);
            m_cPlayer.recttransform.anchoredPosition = Vector2.zero;
            m_nGameStartCountdown = 3;
            // The old countdown is stopped before a fresh enumerator is started, so two countdowns
            // never overlap.
            StopCoroutine(m_ieGameCountdownCoroutine);
            m_ieGameCountdownCoroutine = GameCountdownCoroutine();
            StartCoroutine(m_ieGameCountdownCoroutine);
        }
    }

    /// <summary>
    /// With the count at 3 it shows 3, 2 and 1 for a second each, then GO for a second, then enters
    /// play. It then re-places the current bullet at its own position and schedules the first
    /// attack 0.1 to 2 s later.
    /// </summary>
    private IEnumerator GameCountdownCoroutine()
    {
        while (m_nGameStartCountdown > 0)
        {
            Config.inst.soundPlay(effectSound.timer);
            m_textCountdown.text = m_nGameStartCountdown.ToString();
            yield return new WaitForSeconds(1f);
            m_nGameStartCountdown--;
        }
        Config.inst.soundPlay(effectSound.timer);
        m_textCountdown.text = "GO";
        yield return new WaitForSeconds(1f);
        m_textCountdown.text = string.Empty;
        RecvGameStart();
        RecvAttackStart(m_curBulletState, _bullet.position.x, _bullet.position.y);
        StartAttackStartCoroutine(Random.Range(0.1f, 2f));
    }

    private void PlayerAniJump()
    {
        m_rtJumpAni.gameObject.SetActive(true);
        Vector3 _pos = _bullet.position;
        switch (m_curBulletState)
        {
            case bulletState.top:
                m_rtJumpAni.rotation = Quaternion.Euler(0, 0, 180);
                _pos.y = _bullet.position.y + _bullet.rect.yMax - m_rtJumpAni.rect.yMax;
                break;
            case bulletState.bottom:
                m_rtJumpAni.rotation = Quaternion.Euler(0, 0, 0);
                _pos.y = _bullet.position.y - _bullet.rect.yMax + m_rtJumpAni.rect.yMax;
                break;
            case bulletState.left:
                m_rtJumpAni.rotation = Quaternion.Euler(0, 0, 270);
                _pos.x = _bullet.position.x - _bullet.rect.xMax + m_rtJumpAni.rect.yMax;
                break;
            case bulletState.right:
                m_rtJumpAni.rotation = Quaternion.Euler(0, 0, 90);
                _pos.x = _bullet.position.x + _bullet.rect.xMax - m_rtJumpAni.rect.yMax;
                break;
        }
        m_rtJumpAni.position = _pos;
    }

    private IEnumerator DisableGameEndTextCoroutine()
    {
        yield return new WaitForSeconds(2f);
        m_textCountdown.text = string.Empty;
    }

    private IEnumerator GameOverCoroutine()
    {
        yield return new WaitForSeconds(2f);
        m_textCountdown.text = string.Empty;
        SetGameState(gameState.wait);
        for (int _i = 0; _i < m_cMissile.Length; _i++)
            m_cMissile[_i].gameObject.SetActive(false);
    }

    private IEnumerator AttackStartCoroutine(float _fdelay)
    {
        if (m_curGameState == gameState.play)
        {
            // Speed grows 20% per attack up to double the base, and delays over 1 s scale it down.
            // With a delay of 0.5 and a count of 3: 2/1 × min(320, 400) = 640. With a delay of 2
            // and a count of 10: 2/2 × min(600, 400) = 400.
            m_fAttackMoveSpeed = 2 / Mathf.Max(1, _fdelay) * Mathf.Min(m_fDefaultMoveSpeed * (1 + m_nAttackCount * 0.2f), m_fDefaultMoveSpeed * 2);
            m_nAttackCount++;
            // Missiles appear at the bullet's position on the 5th, 10th and 15th launches only.
            if (m_nAttackCount == 5)
                m_cMissile[0].SetShowMissle(_bullet.anchoredPosition);
            else if (m_nAttackCount == 10)
                m_cMissile[1].SetShowMissle(_bullet.anchoredPosition);
            else if (m_nAttackCount == 15)
                m_cMissile[2].SetShowMissle(_bullet.anchoredPosition);
        }
        yield return new WaitForSeconds(_fdelay);
        // The aim point is the player's position when the delay ends, not when the attack was
        // scheduled.
        RecvAttack(m_cPlayer.transform.position.x, m_cPlayer.transform.position.y);

    }

    public void RecvAttack(float _x, float _y)
    {
        if (m_curGameState == gameState.gameover)
            return;
        Config.inst.soundPlay(effectSound.attack);
        m_rtAttackTarget.position = new Vector3(_x, _y, 0);
        float _angle = GetDegree(m_rtAttackTarget.position, _bullet.position);
        Vector3 _targetPos = m_rtAttackTarget.position;
        Vector3 _startPos = _bullet.position;
        // On each edge, the flight direction is picked from the target's side or angle. The target
        // is then clamped so the flight heads into the area: no higher than a top bullet, at least
        // 10 units above a bottom bullet, and at least 8 units in from a side bullet.
        switch (m_curBulletState)
        {
            case bulletState.top:
                m_attackDirection = (_targetPos.x < _bullet.position.x) ? bulletState.left : bulletState.right;
                if (_targetPos.y > _bullet.position.y)
                    _targetPos.y = _bullet.position.y;
                break;
            case bulletState.bottom:
                m_attackDirection = (_targetPos.x < _bullet.position.x) ? bulletState.left : bulletState.right;
                if (_targetPos.y < _startPos.y + 10)
                    _targetPos.y = _startPos.y + 10;
                break;
            case bulletState.left:
                m_attackDirection = (_angle > 55) ? bulletState.left : bulletState.right;
                if (_targetPos.x < _startPos.x + 8)
                    _targetPos.x = _startPos.x + 8;
                break;
            case bulletState.right:
                m_attackDirection = (_angle > 125 || _angle < 0) ? bulletState.left : bulletState.right;
                if (_targetPos.x > _startPos.x - 8)
                    _targetPos.x = _startPos.x - 8;
                break;
        }
        _bullet.gameObject.SetActive(false);
        m_isAttack = true;
        _bulletAttack.position = _bullet.position;
        _bulletAttack.gameObject.SetActive(true);
        // Right-going flights are mirrored by negative x scale, and left-going ones subtract 180°,
        // so the local left or right axis points at the target. The 50-unit Translate then lifts
        // the bullet off its edge.
        _bulletAttack.transform.localScale = new Vector3((m_attackDirection == bulletState.left) ? 1 : -1, 1, 1);
        _bulletAttack.rotation = Quaternion.Euler(0, 0, GetDegree(_targetPos, _bulletAttack.position) - (m_attackDirection == bulletState.left ? 180 : 0));
        _bulletAttack.transform.Translate(((m_attackDirection == bulletState.left) ? Vector3.left : Vector3.right) * 50);
        PlayerAniJump();
        m_isAttack = true;
    }

    private void AttackMove()
    {
        // The bullet moves along its local axis each frame, and the first edge test that passes,
        // starting with top, ends the flight.
        _bulletAttack.transform.Translate(((m_attackDirection == bulletState.left) ? Vector3.left : Vector3.right) * m_fAttackMoveSpeed * Time.deltaTime);
        if (_bulletAttack.anchoredPosition.y > m_rtArea.rect.yMax)
            AttackEnd(bulletState.top);
        else if (_bulletAttack.anchoredPosition.y < m_rtArea.rect.yMin)
            AttackEnd(bulletState.bottom);
        else if (_bulletAttack.anchoredPosition.x < m_rtArea.rect.xMin)
            AttackEnd(bulletState.left);
        else if (_bulletAttack.anchoredPosition.x > m_rtArea.rect.xMax)
            AttackEnd(bulletState.right);
    }

    public void AttackEnd(bulletState _state)
    {
        _bulletAttack.gameObject.SetActive(false);
        m_curBulletState = _state;
        _bullet.gameObject.SetActive(true);
        Vector2 _pos = _bullet.anchoredPosition;
        // Side landings keep the flight's y and top or bottom landings keep its x, each clamped
        // inside the area. E.g. with xMax 300, a landing x of 295 becomes 287, 13 units in.
        if (_state == bulletState.left || _state == bulletState.right)
        {
            _pos.y = _bulletAttack.anchoredPosition.y;
            if (_pos.y > m_rtArea.rect.yMax)
                _pos.y = m_rtArea.rect.yMax;
            else if (_pos.y - _bullet.rect.yMax + 7 < m_rtArea.rect.yMin)
                _pos.y = m_rtArea.rect.yMin + _bullet.rect.yMax - 7;
        }
        else
        {
            _pos.x = _bulletAttack.anchoredPosition.x;
            if (_pos.x - 13 < m_rtArea.rect.xMin)
                _pos.x = m_rtArea.rect.xMin + 13;
            else if (_pos.x + 13 > m_rtArea.rect.xMax)
                _pos.x = m_rtArea.rect.xMax - 13;
        }
        _bullet.anchoredPosition = _pos;
        m_isAttack = false;
        if (m_curGameState == gameState.play)
        {
            RecvAttackStart(m_curBulletState, _bullet.position.x, _bullet.position.y);
            // The delay range shrinks with the count: 0.5–2 s below 5 attacks, 0.2–1 s below 10,
            // then 0.1–0.5 s.
            StartAttackStartCoroutine(Random.Range(m_nAttackCount < 5 ? 0.5f : m_nAttackCount < 10 ? 0.2f : 0.1f,
               m_nAttackCount < 5 ? 2f : m_nAttackCount < 10 ? 1f : 0.5f));
        }
    }

    private float GetDegree(Vector3 _target, Vector3 _object)
    {
        float _dy = _target.y - _object.y;
        float _dx = _target.x - _object.x;
        // Angle in degrees from -180 to 180, with 0 along +x and positive counter-clockwise, as
        // Atan2 gives.
        return Mathf.Atan2(_dy, _dx) * Mathf.Rad2Deg;
    }

    public void SetStopGameServer()
    {
        m_cItemRegen.SetRegenStop();
        // Halts every coroutine on this behaviour, including the countdown, attack and game-over
        // timers.
        StopAllCoroutines();
    }

    public void SetStartPlay()
    {
        // Index 0 holds the touch-drag tutorial flag; the tutorial is shown until that flag is
        // set.
        if (!m_cTutorial._isTutorial[0])
            m_cTutorial.SetShowTutorial(ttIndex.touchdrag);
        SetGameState(gameState.countdown);
    }

    public void RecvSetAttackReflect(float _x, float _y)
    {
        // Reverses the flight direction and mirrors the bullet's position across the given point
        // along its edge, then aims at that mirrored point. E.g. on the right edge, with bullet y
        // 100 and _y 40, the aim y becomes 100 − 120 = −20.
        Vector3 _scale = _bulletAttack.localScale;
        _scale.x *= -1;
        _bulletAttack.localScale = _scale;
        m_attackDirection = (m_attackDirection == bulletState.left) ? bulletState.right : bulletState.left;
        Vector3 _pos = _bullet.position;
        if (m_curBulletState == bulletState.left || m_curBulletState == bulletState.right)
            _pos.y -= (_pos.y - _y) * 2;
        else
            _pos.x -= (_pos.x - _x) * 2;
        _bulletAttack.rotation = Quaternion.Euler(0, 0, GetDegree(_pos, _bulletAttack.position) - (m_attackDirection == bulletState.left ? 180 : 0));
    }

    public void RecvGameStart()
    {
        SetGameState(gameState.play);
    }
    public void RecvGameOver(bool _isFocus = true)
    {
        Config.inst.m_nBonus = 0;
        // Set directly rather than through SetGameState; the wait state is entered 2 s later by
        // GameOverCoroutine, which also hides the missiles.
        m_curGameState = gameState.gameover;
        m_textCountdown.text = "GAME OVER";
        if (_isFocus)
            Config.inst.SaveRecord();
        Config.inst.soundPlayBgm(false);
        m_cItemRegen.SetRegenStop();
        if (m_ieGameOverCoroutine != null)
            StopCoroutine(m_ieGameOverCoroutine);
        m_ieGameOverCoroutine = GameOverCoroutine();
        StartCoroutine(m_ieGameOverCoroutine);
        if (m_cItemRegen._isDarkness)
            m_cItemRegen._cDarkness.SetGameOver();
    }

    public void RecvAttackStart(bulletState _state, float _x, float _y)
    {
        // Hides the previous edge's bullet when the edge changes; the new one is not activated
        // here.
        if (m_curBulletState != _state)
        {
            m_rtBullet[(int)m_curBulletState].gameObject.SetActive(false);
            m_curBulletState = _state;
        }
        _bullet.position = new Vector3(_x, _y, 0);
    }

    public void StartAttackStartCoroutine(float _fDelay)
    {
        // Only the newest attack coroutine is kept for OnDestroy to stop.
        m_ieAttackStartCoroutine = AttackStartCoroutine(_fDelay);
        StartCoroutine(m_ieAttackStartCoroutine);
    }

    private void SetPlayerPositionInArea()
    {
        Vector3 _pos = m_cPlayer.recttransform.anchoredPosition;
        bool _isRevise = false;
        // Clamps the player inside the area using its rect extents, and writes the position back
        // only if a bound was hit.
        if (_pos.y + m_cPlayer.recttransform.rect.yMax > m_rtArea.rect.yMax)
        {
            _pos.y = m_rtArea.rect.yMax - m_cPlayer.recttransform.rect.yMax;
            _isRevise = true;
        }
        else if (_pos.y + m_cPlayer.recttransform.rect.yMin < m_rtArea.rect.yMin)
        {
            _pos.y = m_rtArea.rect.yMin - m_cPlayer.recttransform.rect.yMin;
            _isRevise = true;
        }
        if (_pos.x + m_cPlayer.recttransform.rect.yMin < m_rtArea.rect.xMin)
        {
            _pos.x = m_rtArea.rect.xMin - m_cPlayer.recttransform.rect.xMin;
            _isRevise = true;
        }
        else if (_pos.x + m_cPlayer.recttransform.rect.yMax > m_rtArea.rect.xMax)
        {
            _pos.x = m_rtArea.rect.xMax - m_cPlayer.recttransform.rect.xMax;
            _isRevise = true;
        }
        if (_isRevise)
            m_cPlayer.recttransform.anchoredPosition = _pos;
    }

    public void SetSlowEnd()
    {
        // Snaps the player to the pointer marker, then captures a fresh offset as if the pointer
        // had just gone down.
        m_cPlayer.transform.position = m_rtMousePointer.position;
        PointerDown();
    }

    private void PointerMove()
    {
        if (m_cPlayer != null)
        {
            Vector2 _value = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
            m_rtMousePointer.position = _value - m_dist;
            // When _isSlow is -1 the player snaps to the pointer. Otherwise, when the player is
            // more than 3 units away, it moves toward the pointer at 300 units/s if _isSlow is 0,
            // and at 150 otherwise.
            if (m_cPlayer._isSlow == -1)
                m_cPlayer.recttransform.anchoredPosition = m_rtMousePointer.anchoredPosition;
            else
            {
                if (Vector2.Distance(m_rtMousePointer.anchoredPosition, m_cPlayer.recttransform.anchoredPosition) > 3)
                {
                    m_cPlayer.transform.Translate((m_rtMousePointer.position - m_cPlayer.transform.position).normalized * 3 * (m_cPlayer._isSlow == 0 ? 100 : 50) * Time.deltaTime);
                }
            }
            SetPlayerPositionInArea();
        }
    }

    public void PointerUp()
    {
        m_isPointerDown = false;
        // The pointer marker is hidden on release only in the snapping mode.
        if (m_cPlayer._isSlow == -1)
            SetMousePointerShow(false);
    }

    public void PointerDown()
    {
        Vector2 _value = (Input.touchCount > 0) ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
        m_dist = _value - (Vector2)m_cPlayer.transform.position;
        m_isPointerDown = true;
    }

    public void SetMousePointerShow(bool _isShow)
    {
        m_rtMousePointer.gameObject.SetActive(_isShow);
    }

    private RectTransform _bullet { get { return m_rtBullet[(int)m_curBulletState]; } }
    private RectTransform _bulletAttack { get { return m_rtBullet[(int)bulletState.attack]; } }

    public bool _isWait { get { return m_curGameState == gameState.wait; } }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Returning false tells the networking layer nothing was written, so this behaviour sends
        // no state.
        return false;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }
}
