/*
 * Holds shared type declarations: the NCMB request verbs, the field-operation contract, NCMB
 * callback delegates and the game's index enums. Most enums end with a max member that equals the
 * number of entries before it.
 */
namespace NCMB.Internal
{
    internal enum ConnectType
    {
        GET,
        POST,
        PUT,
        DELETE,
    }
    /// <summary>
    /// A pending change to a field of an NCMBObject. It can be encoded, merged with the previous
    /// operation on the same field, and applied to the field's old value.
    /// </summary>
    internal interface INCMBFieldOperation
    {
        System.Object Encode();
        INCMBFieldOperation MergeWithPrevious(INCMBFieldOperation previous);
        System.Object Apply(System.Object oldValue, NCMBObject obj, string key);
    }
}

namespace NCMB
{
    /// <summary>
    /// The HTTP callbacks pass back the status code and the response as text or bytes, together
    /// with any NCMBException.
    /// </summary>
    internal delegate void HttpClientCallback(int statusCode, string responseData, NCMBException e);
    internal delegate void HttpClientFileDataCallback(int statusCode, byte[] responseData, NCMBException e);
    public delegate void NCMBCallback(NCMBException error);
    public delegate void NCMBCountCallback(int count, NCMBException error);
    public delegate void NCMBExecuteScriptCallback(byte[] data, NCMBException error);
    public delegate void NCMBGetCallback<T>(T obj, NCMBException error);
    public delegate void NCMBGetFileCallback(byte[] data, NCMBException error);
    public delegate void NCMBGetTokenCallback(string token, NCMBException error);
    public delegate void NCMBQueryCallback<T>(System.Collections.Generic.List<T> objects, NCMBException error);
}


/// <summary>
/// Indexes for player-prefs entries.
/// </summary>
public enum ppIndex
{
    id = 0,
    password,
    record,
    playerName,
    mute,
    skipAD,
    playcount,
    /// <summary>
    /// CTutorial adds the tutorial index to this value, so later ttIndex entries map onto the
    /// ppIndex entries that follow.
    /// </summary>
    ttTouchDrag,
    max,
}

public enum nsIndex
{
    PlayerData = 0,
    ServerData,
    userName,
    GiftCode,
    PlayerName,
    Record,
    History,
    Point,
    VersionIndex,
    max,
}

public enum bulletState { top, bottom, left, right, attack, max };

public enum gameState
{
    wait,
    countdown,
    play,
    gameover,
    max
};

public enum effectSound
{
    attack,
    att01,
    att02,
    timer,
    pickup,
    max
};

public enum itemIndex
{
    reflect,
    slow,
    darkness,
    coin,
    superslow,
    max
};

public enum noticeIndex
{
    NONE = 0,
    MSG_RESET_NICKNAME,
    MSG_DONATE_SUCCESS,
    ERR_DONATE_FAILED,
    MAX
}

/// <summary>
/// These members have fixed numeric values rather than counts, so they must be cast to int before
/// use as limits.
/// </summary>
public enum consts
{
    rankerMax = 50,
    playerMax = 3,
}
