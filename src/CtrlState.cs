//ペアリング状態ボタンの状態
public class CtrlState
{
    public CtrlStateType pairType; //ペアリング状態

    public CtrlStateType connectType; // 接続状態

    /// <summary>
    /// Stores both values as passed; the fields stay public, so callers can change them later.
    /// </summary>
    public CtrlState(CtrlStateType pairType, CtrlStateType connectType)
    {
        this.pairType = pairType;
        this.connectType = connectType;
    }
}
