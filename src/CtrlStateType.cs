public enum Ctrl
{
    Left,
    Right,
}

public enum CtrlStateType
{
    None,
    Out,
    Left,
    Right,
    Both,
}
