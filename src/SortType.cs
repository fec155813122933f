/// <summary>
/// Pairs a display title with a SORT_TYPE_ENUM value, so a sort order carries both its label and
/// its kind. The private constructor limits instances to the ten static fields and
/// default(SortType), whose Type is None and Title null. The ascending and descending members of
/// each pair share one title, so Type, not Title, tells the direction. Enum values run in
/// declaration order from 0 for None up to 10 for PopularityDescending.
/// </summary>
public struct SortType
{
    public enum SORT_TYPE_ENUM
    {
        None = 0,
        PlayTimeAscending,
        PlayTimeDescending,
        PriceAscending,
        PriceDescending,
        InstallDateAscending,
        InstallDateDescending,
        BoughtDateAscending,
        BoughtDateDescending,
        PopularityAscending,
        PopularityDescending
    }
    public static readonly SortType PlayTimeAscending = new SortType("起動順", SORT_TYPE_ENUM.PlayTimeAscending);
    public static readonly SortType PlayTimeDescending = new SortType("起動順", SORT_TYPE_ENUM.PlayTimeDescending);
    public static readonly SortType PriceAscending = new SortType("価格順", SORT_TYPE_ENUM.PriceAscending);
    public static readonly SortType PriceDescending = new SortType("価格順", SORT_TYPE_ENUM.PriceDescending);
    public static readonly SortType InstallDateAscending = new SortType("インストール順", SORT_TYPE_ENUM.InstallDateAscending);
    public static readonly SortType InstallDateDescending = new SortType("インストール順", SORT_TYPE_ENUM.InstallDateDescending);
    public static readonly SortType BoughtDateAscending = new SortType("購入時間順", SORT_TYPE_ENUM.BoughtDateAscending);
    public static readonly SortType BoughtDateDescending = new SortType("購入時間順", SORT_TYPE_ENUM.BoughtDateDescending);
    public static readonly SortType PopularityAscending = new SortType("人気順", SORT_TYPE_ENUM.PopularityAscending);
    public static readonly SortType PopularityDescending = new SortType("人気順", SORT_TYPE_ENUM.PopularityDescending);

    private SortType(string title, SORT_TYPE_ENUM type)
    {
        Title = title;
        Type = type;
    }

    public SORT_TYPE_ENUM Type { get; private set; }
    public string Title { get; private set; }
}
