/// <summary>
/// 许可证服务器的请求和应答
/// </summary>
public struct UserInfo
{
    public string Cmd;
    public string Type;
    public string Name;
    public string Key;
    public string Addr;
    /// <summary>
    /// Dates and the remaining amount are held as text, like every other field.
    /// </summary>
    public string Date;
    public string Now;
    public string Remain;
}
