/// <summary>
/// 设计工具发来的调用: 函数名和参数
/// </summary>
public class PyFunc {
    public string func;
    public string param;
}
