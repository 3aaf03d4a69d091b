namespace MyCoolMod
{
    /// <summary>
    /// Index used by HornSignalRegistry to select radius, clip and enemy behaviour.
    /// </summary>
    public enum HornSignalType
    {
        Navigation,   // обычный дальний сигнал зов
        Alarm         // боевой ближний сигнал + бафф
    }
}
