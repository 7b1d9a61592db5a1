/// <summary>
/// 圖形顯示的種類
/// </summary>
public enum GRAPH_TYPE
{
    /// <summary>
    /// Members take default values counting up from zero in this order.
    /// </summary>
    VXY,
    VZ,
    MIN_DIST,
    DMODE,
    POSX,
    POSY,
    POSZ,
    AX,
    AY,
    AZ,
    VX,
    VY
}
