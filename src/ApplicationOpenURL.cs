/// <summary>
/// Opens one of two fixed support web pages in the system browser, chosen by the enum value passed
/// to Onclick; Awake keeps the first instance as the shared Instance.
/// </summary>
public class ApplicationOpenURL : UnityEngine.MonoBehaviour
{
    public static ApplicationOpenURL Instance;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
    //外部リンク
    public void Onclick(SHARP_URLS select)
    {
        string url = string.Empty;
        switch (select)
        {
            //ソフトウェア更新
            case SHARP_URLS.SHARP_DOWNLOAD:
                url = "https://www.vendor.example/support/xrostella/software/UH-VH1C/pc.html";
                break;
            //お問い合わせ
            case SHARP_URLS.SHARP_HELP:
                url = "https://faq.vendor.example/faq/query?cname=UH-VH1C";
                break;
        }
        // A select value that matches neither case leaves url as the empty string, and that string
        // is still passed to OpenURL.
        UnityEngine.Application.OpenURL(url);
    }
}
