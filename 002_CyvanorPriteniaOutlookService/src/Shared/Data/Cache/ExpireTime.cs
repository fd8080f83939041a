namespace Cyvanor.Pritenia.Shared.Data.Cache
{
    /// <summary>
    /// Lifetimes for MemoryCacheForAddin entries; Helpers.GetExpireTime turns one into a point in time.
    /// </summary>
    public enum ExpireTime
    {
        Five,
        FiveMinutes,
        Minutes10,
        Minutes30,
        ThirtyFiveMinutes,
        Minutes60,
        SixtyMinutes,
        Medium,
        ThreeHours,
        Long,
        Day,
        VeryLong,
        Month
    }
}
