namespace DallaVo.Utilities.Adverts
{
    /// <summary>
    /// The kinds of advert that a game manager may request.
    /// </summary>
    public enum AdType
    {
        Banner,
        Interstitial,
        RewardedVideo
    }
}
