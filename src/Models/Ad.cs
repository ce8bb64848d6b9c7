namespace GarsaLio.Models
{
    /// <summary>An advertisement of the web settings (WebSetting.Ads); nothing reads its parts yet.</summary>
    public class Ad
    {
    }
}
