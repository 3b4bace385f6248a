namespace QuavoTo
{
    public static class DefineCommon
    {
        // Values of DramaMasterData.Sex (the drama's target audience).
        public static class DataCategorize
        {
            /// <summary>
            /// DeviceUtil compares LoadedDramaData.Sex with this value to choose the social pages
            /// and app list.
            /// </summary>
            public const int FEMALE = 2;
        }
    }

    // Asset group ids of the server (asset_group_id, ex_asset_group_id, the debug grant's asset_id);
    // ExchangeProductItem shows 2 as ruby, 3 as ticket, 4 as point.
    public static class ASSET
    {
        public const int RUBY = 2;
        public const int TICKET = 3;
        public const int POINT = 4;
    }

    /// <summary>
    /// The members take ASSET's constants so both stay in step; change the values in ASSET only.
    /// </summary>
    public enum ASSET_GROUP_ID
    {
        RUBY = ASSET.RUBY,
        TICKET = ASSET.TICKET,
        POINT = ASSET.POINT,
    }
}
