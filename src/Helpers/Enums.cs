namespace DradaTra.Helpers
{
    public enum CALL_STATES { unknown, dialing, ringing, talking, hold, conf }

    public enum CALL_DIRECTION { INCOMING, OUTGOING }

    public enum SPEED_CALL_TYPE { Milelix, Personal, Google, Microsoft }

    public enum SIP_STATES { UNKNOWN }

    /// <summary>
    /// Parsed by name from Settings.AutoAnswerMode.
    /// </summary>
    public enum AUTOANSWERMODE { OFF, ON }
}
