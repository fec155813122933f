/*
 * Defines the kinds of app list, each with a fixed set of sort choices for a dropdown and an
 * optional title. The instances are static and are picked by enum in GetByType. Options holds the
 * sort titles in the same order as SortType, so a dropdown index maps straight to a sort type.
 */
using System.Collections.Generic;

/**
* App list type.
*/
[System.Serializable]
public struct ListType
{

    /** Available types of app lists.*/
    public enum LIST_TYPE_ENUM
    {
        STORE,
        MY,
        INSTALLED,
        BOUGHT,
        LAST_PLAYED,
    }

    /// <summary>
    /// STORE and MY offer the same three sorts and are the only kinds with a title; the others pass
    /// null.
    /// </summary>
    public readonly static ListType STORE = new ListType(LIST_TYPE_ENUM.STORE, new SortType[] { global::SortType.PopularityDescending, global::SortType.PriceAscending, global::SortType.PlayTimeDescending }, Common.STORE_APP_LIST_TITLE);
    public readonly static ListType MY = new ListType(LIST_TYPE_ENUM.MY, new SortType[] { global::SortType.PopularityDescending, global::SortType.PriceAscending, global::SortType.PlayTimeDescending }, Common.MY_APP_LIST_TITLE);
    public readonly static ListType INSTALLED = new ListType(LIST_TYPE_ENUM.INSTALLED, new SortType[] { global::SortType.InstallDateAscending, global::SortType.InstallDateDescending }, null);
    public readonly static ListType BOUGHT = new ListType(LIST_TYPE_ENUM.BOUGHT, new SortType[] { global::SortType.PriceAscending, global::SortType.PriceDescending, global::SortType.BoughtDateAscending, global::SortType.BoughtDateDescending }, null);
    public readonly static ListType LAST_PLAYED = new ListType(LIST_TYPE_ENUM.LAST_PLAYED, new SortType[] { global::SortType.PlayTimeAscending, global::SortType.PlayTimeDescending }, null);

    public LIST_TYPE_ENUM Type { get; private set; }

    public string Title { get; private set; }

    public SortType[] SortType { get; private set; }

    public List<string> Options { get; private set; }

    /// <summary>
    /// Initialize list type.
    /// </summary>
    /// <param name="type">Type of app list.</param>
    /// <param name="sortType">SortType of app list.</param>
    /// <param name="title">Title of app list.</param>
    public ListType(LIST_TYPE_ENUM type, SortType[] sortType, string title = null)
    {
        this.Type = type;
        this.SortType = sortType;
        this.Title = title;
        // Options is never null and can go straight to a dropdown; a null sort array gives an
        // empty list.
        if (sortType != null)
        {
            this.Options = new List<string>();
            for (int n = 0; n < sortType.Length; n++)
            {
                this.Options.Add(sortType[n].Title);
            }
        }
        else
        {
            this.Options = new List<string>();
        }

    }


    /// <summary>
    ///  Sort by order by index.
    /// </summary>
    /// <param name="index">Base 0.</param>
    /// <returns></returns>
    public SortType.SORT_TYPE_ENUM GetSortType(int index)
    {
        // A missing array, or an index at or past the end, yields None, which ReSortListByOrder
        // treats as upload order. For example, index 3 on INSTALLED's two sorts gives None. A
        // negative index is not caught and throws.
        if (this.SortType == null || index >= this.SortType.Length)
        {
            return global::SortType.SORT_TYPE_ENUM.None;
        }

        return this.SortType[index].Type;
    }

    /// <summary>
    /// Get ListType by type.
    /// </summary>
    /// <param name="type">Type of app list.</param>
    /// <return>ListType by type.</return>
    public static ListType GetByType(LIST_TYPE_ENUM type)
    {
        switch (type)
        {
            case LIST_TYPE_ENUM.STORE:
                return STORE;
            case LIST_TYPE_ENUM.MY:
                return MY;
            case LIST_TYPE_ENUM.INSTALLED:
                return INSTALLED;
            case LIST_TYPE_ENUM.BOUGHT:
                return BOUGHT;
            case LIST_TYPE_ENUM.LAST_PLAYED:
                return LAST_PLAYED;
        }
        // Any value outside the enum falls back to STORE.
        return STORE;
    }
}
