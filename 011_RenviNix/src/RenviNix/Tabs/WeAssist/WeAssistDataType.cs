namespace RenviNix.Tabs.WeAssist
{
    /// <summary>
    /// The WeAssist values the tab shows, one per panel row; Other is every register without a row.
    /// WeAssistRegistersHelper builds DistanceRegister0..6 and AssistSpeedRegister0..6 by name.
    /// </summary>
    public enum WeAssistDataType
    {
        Assist,
        AssistDistanceBackwards,
        AssistDistanceForwards,
        AssistDistanceReset,
        AssistMode,
        AssistSessions,
        AssistSpeedRegister0,
        AssistSpeedRegister1,
        AssistSpeedRegister2,
        AssistSpeedRegister3,
        AssistSpeedRegister4,
        AssistSpeedRegister5,
        AssistSpeedRegister6,
        AssistedDistanceTotal,
        CasterSerialNumber,
        DEC,
        DirectionalLock,
        DistanceRegister0,
        DistanceRegister1,
        DistanceRegister2,
        DistanceRegister3,
        DistanceRegister4,
        DistanceRegister5,
        DistanceRegister6,
        DistanceReset,
        DistanceTotal,
        GravityCompensation,
        Incline,
        MCSwNumber,
        MCSwNumberVerMajor,
        MCSwNumberVerMinor,
        Neutral,
        Other,
        Speed,
        Status,
        SwNumber,
        SwNumberVerMajor,
        SwNumberVerMinor,
        TotalLock
    }
}
