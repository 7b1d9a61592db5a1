/// <summary>
/// 消息解析状态: 0xFE, 4字节长度, JSON
/// </summary>
public enum ParseState {
    IDLE,
    GOT_STA,
    GOT_LEN
}
