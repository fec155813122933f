using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Recomputes cell size whenever this rect changes, keeping the cell's aspect ratio.
/// </summary>
[RequireComponent(typeof(GridLayoutGroup))]
public class CellItemControl : MonoBehaviour
{
    private GridLayoutGroup _GridLayoutGroup;
    private RectTransform _RectTransform;
    void Start()
    {
        _GridLayoutGroup = GetComponent<GridLayoutGroup>();
        _RectTransform = GetComponent<RectTransform>();
    }
    void OnRectTransformDimensionsChange()
    {
        // Resize events can arrive before Start has cached the components.
        if (_GridLayoutGroup == null || _RectTransform == null)
        {
            return;
        }

        float gridWidth = Common.CELL_SIZE_MAX_WIDTH;
        // Number of CELL_SIZE_MAX_WIDTH-wide cells that fit; spacing is added once because n cells
        // need only n-1 gaps. Width 1000, padding 0, spacing 10 gives 1010/340 = 2.
        int count = (int)((_RectTransform.rect.width - _GridLayoutGroup.padding.left - _GridLayoutGroup.padding.right + _GridLayoutGroup.spacing.x) / (gridWidth + _GridLayoutGroup.spacing.x));
        float widthWithoutSpacing = Common.CELL_SIZE_MAX_WIDTH;
        // When more children exist than fit, cells shrink so one extra column fits, but never
        // below CELL_SIZE_MIN_WIDTH.
        if (count + 1 < transform.childCount)
        {
            widthWithoutSpacing = (_RectTransform.rect.width - _GridLayoutGroup.padding.left - _GridLayoutGroup.padding.right - (count * _GridLayoutGroup.spacing.x)) / (count + 1);
        }
        widthWithoutSpacing = Mathf.Clamp(widthWithoutSpacing, Common.CELL_SIZE_MIN_WIDTH, gridWidth);

        _GridLayoutGroup.cellSize = new Vector2(widthWithoutSpacing, widthWithoutSpacing * _GridLayoutGroup.cellSize.y / _GridLayoutGroup.cellSize.x);
    }

    void Update()
    {
        // Keeps the window at least SCREEN_MIN_WIDTH by SCREEN_MIN_HEIGHT.
        if (Screen.width < Common.SCREEN_MIN_WIDTH || Screen.height < Common.SCREEN_MIN_HEIGHT)
        {
            Screen.SetResolution(Mathf.Max(Screen.width,Common.SCREEN_MIN_WIDTH), Mathf.Max(Screen.height,Common.SCREEN_MIN_HEIGHT), false);
        }
    }
}
