namespace CVGenApiGridLib
{
    /// <summary>
    /// Selects the node information GetInfoAs... reads; same names and values as
    /// Cvb.GenApi.TNodeInfo, which the native node functions take.
    /// </summary>
    public enum TNodeInfo
    {
        NI_Name = 0,
        NI_DisplayName = 1,
        NI_AccessMode = 2,
        NI_Max = 3,
        NI_Min = 4,
        NI_Increment = 5,
        NI_NumEnumEntries = 6,
        NI_Streamable = 7,
        NI_CachingMode = 8,
        NI_Tooltip = 9,
        NI_Description = 10,
        NI_Visibility = 11,
        NI_PollingTime = 12,
        NI_EventID = 13,
        NI_RegisterAddress = 14,
        NI_RegisterLength = 15,
        NI_Representation = 16,
        NI_Unit = 17,
        NI_AliasName = 18,
        NI_Deprecated = 19
    }
}
