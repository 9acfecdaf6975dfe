/// <summary>
/// 主機回應相關的資料定義
/// </summary>
public class WebData
{
    /// <summary>
    /// 資料狀態 (同主機回應的 code, 見 ConnManager 的 RESP_CODE_*)
    /// </summary>
    public enum DataStatus
    {
        // 5: 無權存取, 例如好友數已達上限
        ReachesToMax = 5,

        // 9: 資料已存在
        Duplicated = 9
    }
}
