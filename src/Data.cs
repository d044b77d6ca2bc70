namespace RalnoNix.Data
{
    /// <summary>
    /// Implicit values start at zero, so a default-initialized field of this type holds DIR_READ.
    /// </summary>
    public enum OPT_DIR
    {
        DIR_READ,
        DIR_WRITE
    }

    /// <summary>
    /// Values run from 0 to 15 in declaration order, so inserting or reordering a member shifts
    /// every later number.
    /// </summary>
    public enum STATE
    {
        STATE_HANDSHAKE1,
        STATE_HANDSHAKE2,
        STATE_HANDSHAKE3,
        STATE_HANDSHAKE4,
        STATE_HANDSHAKE5,
        STATE_HANDSHAKE6,
        STATE_HANDSHAKE7,
        STATE_READ1,
        STATE_READ2,
        STATE_READ3,
        STATE_READ4,
        STATE_READ5,
        STATE_WRITE1,
        STATE_WRITE2,
        STATE_WRITE3,
        STATE_WRITE4
    }

    public enum PROMPT
    {
        SUCCESS,
        ILLEGAL_DATA,
        PWD_ERR,
        FAIL
    }

    /// <summary>
    /// It has no access modifier, so it is internal to its assembly.
    /// </summary>
    enum SUBAUDIO_TYPE
    {
        CTCSS,
        CDCSS
    }
}
