/// <summary>
/// Two bool switches a view exposes, for its HmdPlugCaption and its bottom info.
/// </summary>
public interface IUpdatingView
{
    void SetHmdPlugCaption(bool value);

    void ShowBottomInfo(bool value);
}
