/// <summary>
/// フォーメーション情報 [ドローン, フレーム]
/// </summary>
public class Dancestep
{
    /// <summary>
    /// 位置 (m)、zは高さ
    /// </summary>
    public float[,] x;
    public float[,] y;
    public float[,] z;

    /// <summary>
    /// 色 0..255
    /// </summary>
    public byte[,] r;
    public byte[,] g;
    public byte[,] b;

    /// <summary>
    /// ヨー角 (1/100度)
    /// </summary>
    public int[,] yaw;

    /// <summary>
    /// フリップ方向 * 16
    /// </summary>
    public byte[,] ctr;
}
