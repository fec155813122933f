/// <summary>
/// Returns a new TextAnimation for the TextColor type and null for every other type.
/// </summary>
public static class Factory
{
    public static IAnimation GetInterface(AnimationUIManager.AnimationUIType type)
    {
        if(type == AnimationUIManager.AnimationUIType.TextColor)
        {
            return new TextAnimation();
        }
        else
        {
            return default;
        }
    }
}
